namespace IRWPFUserInterface.Windows
{
    using System.Windows;
    using IRWPFUserInterface.Containers;

    /// <summary>
    /// Edits the camera settings.
    /// </summary>
    public partial class SettingsWindow : Window
    {
        /// <summary>
        /// The settings that OK writes to.
        /// </summary>
        private CameraSettings settings;

        /// <summary>
        /// Initializes a new instance of the <see cref="SettingsWindow"/> class.
        /// </summary>
        /// <param name="settings">
        /// The camera settings to edit.
        /// </param>
        public SettingsWindow(CameraSettings settings)
        {
            this.InitializeComponent();
            // Kept so OK can write back into the same object; nothing is written until OkClick, so
            // cancelling leaves it unchanged.
            this.settings = settings;
            this.ZoomFactorBox.Value = settings.ZoomFactor;
            this.LodMaxLevelsBox.Value = settings.LodMaxLevels;
        }

        /// <summary>
        /// Writes the values to the settings.
        /// </summary>
        private void OkClick(object sender, RoutedEventArgs e)
        {
            // A cleared box yields null; the ?? keeps the previous value instead of writing zero
            // or throwing.
            this.settings.ZoomFactor = this.ZoomFactorBox.Value ?? this.settings.ZoomFactor;
            this.settings.LodMaxLevels = this.LodMaxLevelsBox.Value ?? this.settings.LodMaxLevels;
            this.DialogResult = true;
        }
    }
}
