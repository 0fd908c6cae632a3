/*
 * Dialog window that reports the user's OK or Cancel choice through DialogResult, true or false,
 * and then closes itself.
 */
using System.Windows;
using System.Windows.Controls;

namespace WpfPaintUtils.Windows {
  /// <summary>
  /// Interaction logic for DuplicateWindow.xaml
  /// </summary>
  public partial class DuplicateWindow : Window {
    public DuplicateWindow() {
      InitializeComponent();
    }

    private void OkClick(object sender, RoutedEventArgs e) {
      // Setting DialogResult works only when the window was opened with ShowDialog; otherwise WPF
      // throws.
      DialogResult = true;
      Close();
    }

    private void CancelClick(object sender, RoutedEventArgs e) {
      DialogResult = false;
      Close();
    }


  }
}
