namespace IRWPFUserInterface.Windows
{
    using System.Windows;

    /// <summary>
    /// Asks for a bookmark's name, and whether to save the prototile image with it.
    /// </summary>
    public partial class NameBookmarkWindow : Window
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NameBookmarkWindow"/> class.
        /// </summary>
        public NameBookmarkWindow()
        {
            // Builds the controls declared in the window's XAML, so it must run before anything
            // touches them.
            this.InitializeComponent();
        }

        /// <summary>
        /// Closes the dialog with DialogResult true.
        /// </summary>
        private void OkClick(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window opened with ShowDialog and makes ShowDialog
            // return true; nothing calls Close directly.
            this.DialogResult = true;
        }
    }
}
