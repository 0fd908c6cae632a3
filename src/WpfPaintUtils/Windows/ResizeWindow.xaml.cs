using System.Windows;

namespace WpfPaintUtils.Windows {
  /// <summary>
  /// Asks for the new size of the image or the canvas, starting at the paint window's canvas size.
  /// </summary>
  public partial class ResizeWindow : Window {
    public ResizeWindow(PaintWindow paintWindow) {
      InitializeComponent();
      Owner = paintWindow;
      width.Text = paintWindow.canvas.Width.ToString();
      height.Text = paintWindow.canvas.Height.ToString();
    }

    private void OkClick(object sender, RoutedEventArgs e) {
      // Setting DialogResult closes the dialog, and ShowDialog then returns true.
      DialogResult = true;
    }
  }
}
