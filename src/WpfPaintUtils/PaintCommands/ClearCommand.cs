/*
 * Fills the canvas bitmap with the brush colour that was current when the command was created,
 * after first copying its pixels so Undo can show the copy again. The bitmap is the Image source
 * inside the first Border on the canvas named "canvas".
 */
using System.Windows;
using System.Linq;

using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Windows.Controls;

using WpfPaintUtils.Windows;

namespace WpfPaintUtils.PaintCommands
{
  class ClearCommand : IPaintCommand
  {
    PaintWindow mainWindow;
    WriteableBitmap oldImage;
    Color clearColor;

    public ClearCommand(PaintWindow mainWindow)
    {
      this.mainWindow = mainWindow;
      // Captured at construction, so later colour changes do not alter what a repeated Execute
      // clears to.
      clearColor = mainWindow.brushColor.SelectedColor;
    }

    public void Execute()
    {
      Canvas myCanvas = mainWindow.FindName("canvas") as Canvas;
      WriteableBitmap myBitmap = ((myCanvas.Children.OfType<Border>().First().Child as Image).Source as WriteableBitmap);
      // An empty bitmap with the same size, DPI, format and palette, which receives the pixel
      // copy.
      oldImage = new WriteableBitmap(myBitmap.PixelWidth, myBitmap.PixelHeight, myBitmap.DpiX, myBitmap.DpiY, myBitmap.Format, myBitmap.Palette);

      Rect origRect = new Rect(new Point(0,0), new Point(myBitmap.PixelWidth, myBitmap.PixelHeight));

      WriteableBitmapExtensions.Blit(oldImage, origRect, myBitmap, origRect);

      myBitmap.Clear(clearColor);

      mainWindow.InvokeMemoryImageChanged();
    }

    /// <summary>
    /// Swaps the image source to the saved copy instead of writing pixels back, so the cleared
    /// bitmap object is simply no longer displayed.
    /// </summary>
    public void Undo()
    {
      Canvas myCanvas = mainWindow.FindName("canvas") as Canvas;
      (myCanvas.Children.OfType<Border>().First().Child as Image).Source = oldImage;
    }
  }
}
