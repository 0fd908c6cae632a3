namespace IRWPFUserInterface.Windows
{
    using System.Windows;

    /// <summary>
    /// Tells what the program is.
    /// </summary>
    public partial class About : Window
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="About"/> class.
        /// </summary>
        public About()
        {
            // Builds the XAML-defined content; named controls are null until this runs.
            this.InitializeComponent();
        }
    }
}
