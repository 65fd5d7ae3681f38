using System.Windows;
using IxdeTor.Services;

namespace IxdeTor
{
  /// <summary>
  /// Live image with camera switch and zoom; the AOI bar shows for the RPC camera only.
  /// </summary>
  public partial class MainWindow : Window
  {
    public MainWindow()
    {
      InitializeComponent();
    }

    private void SetRpcAoiClick(object sender, RoutedEventArgs e)
    {
      int topLeftX, topLeftY, bottomRightX, bottomRightY;
      if (int.TryParse(AoiTopLeftX.Text, out topLeftX) && int.TryParse(AoiTopLeftY.Text, out topLeftY)
          && int.TryParse(AoiBottomRightX.Text, out bottomRightX) && int.TryParse(AoiBottomRightY.Text, out bottomRightY))
        ServerComService.Instance.SetRpcAoi(topLeftX, topLeftY, bottomRightX, bottomRightY);
    }

    private void ResetRpcAoiClick(object sender, RoutedEventArgs e)
    {
      ServerComService.Instance.ResetRpcAoi();
    }
  }
}
