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

    private void Button_Click(object sender, RoutedEventArgs e) {
      DialogResult = true;
      Close();
    }

    private void Button_Click_1(object sender, RoutedEventArgs e) {
      DialogResult = false;
      Close();
    }


  }
}
