namespace IRWPFUserInterface.Windows
{
    using System;
    using System.Windows;

    /// <summary>
    /// Asks for the width and height of an image to save.
    /// </summary>
    public partial class ChooseResolutionWindow : Window
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ChooseResolutionWindow"/> class.
        /// </summary>
        /// <param name="width">
        /// The width to start at.
        /// </param>
        /// <param name="height">
        /// The height to start at.
        /// </param>
        public ChooseResolutionWindow(double width, double height)
        {
            this.InitializeComponent();
            // Rounds to the nearest whole pixel, e.g. 799.6 becomes 800; midpoints go to even, so
            // 2.5 becomes 2.
            this.WidthBox.Value = (int)Math.Round(width);
            this.HeightBox.Value = (int)Math.Round(height);
        }

        /// <summary>
        /// Gets the chosen width and height.
        /// </summary>
        public int[] Dimensions
        {
            // An empty box yields 1 instead of null.
            get { return new[] { this.WidthBox.Value ?? 1, this.HeightBox.Value ?? 1 }; }
        }

        /// <summary>
        /// Closes the dialog with DialogResult true.
        /// </summary>
        private void OkClick(object sender, RoutedEventArgs e)
        {
            // Setting this closes the window; ShowDialog returns true.
            this.DialogResult = true;
        }
    }
}
