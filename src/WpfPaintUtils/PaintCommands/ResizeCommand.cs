/*
 * Resizes the canvas, its image, or both, to a given pixel width and height. The constructor
 * records the canvas size and Execute keeps the old bitmap object. Undo therefore restores the
 * previous state by swapping references instead of scaling back, which avoids a second lossy
 * bilinear resize. Both methods end by raising the memory-image-changed notification.
 */
using System.Windows;
using Match = System.Text.RegularExpressions.Match;
using Regex = System.Text.RegularExpressions.Regex;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

using WpfPaintUtils.Windows;

using System.Linq;

namespace WpfPaintUtils.PaintCommands
{
  class ResizeCommand : IPaintCommand
  {
    int width, height;
    bool resizeCanvas, resizeImage;
    Canvas theCanvas;
    PaintWindow mainWindow;
    double oldCanvasW, oldCanvasH;
    WriteableBitmap oldBitmap;

    public ResizeCommand(PaintWindow mainWindow, int w, int h, bool resizeCanvas, bool resizeImage)
    {
      this.mainWindow = mainWindow;
      theCanvas = mainWindow.FindName("canvas") as Canvas;
      // Captured at construction rather than in Execute; CreateNewImageCommand builds this command
      // inside its own Execute.
      oldCanvasH = theCanvas.Height;
      oldCanvasW = theCanvas.Width;
      width = w;
      height = h;
      this.resizeCanvas = resizeCanvas;
      this.resizeImage = resizeImage;
    }

    public void Execute()
    {
      if (resizeImage)
      {
        this.oldBitmap = ((theCanvas.Children.OfType<Border>().First().Child as Image).Source as WriteableBitmap);
        (theCanvas.Children.OfType<Border>().First().Child as Image).Source = this.oldBitmap.Resize(width, height, WriteableBitmapExtensions.Interpolation.Bilinear);

        mainWindow.CreatePreviewBitmap();
      }
      
      if (resizeCanvas) 
      {
        // The canvas takes the integer pixel size directly, so a 640x480 resize makes it 640 by
        // 480 units.
        theCanvas.Width = width;
        theCanvas.Height = height;
      }
      mainWindow.InvokeMemoryImageChanged();
    }

    public void Undo()
    {
      if (resizeImage) {
        (theCanvas.Children.OfType<Border>().First().Child as Image).Source = this.oldBitmap;
        mainWindow.CreatePreviewBitmap();
      }
      
      if (resizeCanvas)
      {
        theCanvas.Width = oldCanvasW;
        theCanvas.Height = oldCanvasH;
      }
      mainWindow.InvokeMemoryImageChanged();
    }
  }
}
