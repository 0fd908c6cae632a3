namespace IRWPFUserInterface
{
    using System.Windows;
    using WpfPaintUtils.Windows;

    /// <summary>
    /// The Inductive Rotation program.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Gets the program's one paint window, where the prototile is drawn.
        /// </summary>
        public PaintWindow PaintWindow { get; private set; }

        /// <summary>
        /// Makes the paint window, then opens the main window, whose loading subscribes to it.
        /// </summary>
        /// <param name="e">
        /// The <see cref="StartupEventArgs"/> instance containing the event data.
        /// </param>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // Created before the main window, whose Loaded handler subscribes to it. It stays
            // hidden until OpenPaintWindow shows it.
            this.PaintWindow = new PaintWindow();
            this.MainWindow = new InductiveRotationWindow();
            this.MainWindow.Show();
        }
    }
}
