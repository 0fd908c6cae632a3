/*
 * Tiles the canvas content two by two. It renders the canvas to a PNG, reloads that PNG as the
 * window's image, then copies the bitmap into the four quadrants of a bitmap twice as wide and
 * tall. With flip set, the three added tiles are mirrored; with keepSize the result is scaled back
 * to the source size, otherwise the canvas doubles. The canvas size from the constructor and the
 * stored image are restored on Undo, and both paths rebuild the preview and raise the
 * memory-image-changed notification.
 */
using System.Windows;
using Match = System.Text.RegularExpressions.Match;
using Regex = System.Text.RegularExpressions.Regex;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using WriteableBitmapEx = System.Windows.Media.Imaging.WriteableBitmapExtensions;

using System.IO;
using System.Linq;

using WpfPaintUtils.Windows;
using GraphicsUtilities.UI;

namespace WpfPaintUtils.PaintCommands
{
  class DuplicateCommand : IPaintCommand
  {
    Canvas theCanvas;
    PaintWindow mainWindow;
    WriteableBitmap oldImage;
    double cOldWidth, cOldHeight;

    /// <summary>
    /// flip mirrors the three added tiles; keepSize scales the doubled result back down instead of
    /// enlarging the canvas.
    /// </summary>
    bool flip, keepSize;

    public DuplicateCommand(PaintWindow paintWindow, bool flip, bool keepSize)
    {
      mainWindow = paintWindow;
      theCanvas = mainWindow.FindName("canvas") as Canvas;
      cOldHeight = theCanvas.Height;
      cOldWidth = theCanvas.Width;

      this.flip = flip;
      this.keepSize = keepSize;
    }

    public void Execute()
    {
      // Called before the snapshot, so whatever it hides stays out of the PNG.
      mainWindow.HideCanvasHelpers();

      MemoryStream ms = new MemoryStream();

      UIUtils.CreatePNGSnapShot(theCanvas, ms, 1);
      // Rewinding after the write lets LoadImage read the PNG from its first byte.
      ms.Position = 0;

      mainWindow.LoadImage(ms);
      // Read after LoadImage has replaced the source, so the bitmap kept for Undo is the one
      // decoded from the snapshot.
      oldImage = (theCanvas.Children.OfType<Border>().First().Child as Image).Source as WriteableBitmap;


      WriteableBitmap src = (theCanvas.Children.OfType<Border>().First().Child as Image).Source as WriteableBitmap;

      // Example: a 200x150 source gives a 400x300 destination.
      WriteableBitmap dst = new WriteableBitmap(src.PixelWidth * 2, src.PixelHeight * 2, src.DpiX, src.DpiY, src.Format, src.Palette);

      Rect orig = new Rect(new Point(0,0), new Point(src.PixelWidth, src.PixelHeight));
      // Quadrants for that example: top-left (0,0)-(200,150), top-right (200,0)-(400,150),
      // bottom-left (0,150)-(200,300), bottom-right (200,150)-(400,300).
      Rect origToRight = new Rect(new Point(src.PixelWidth,0), new Point(src.PixelWidth * 2, src.PixelHeight));
      Rect origToLower = new Rect(new Point(0,src.PixelHeight), new Point(src.PixelWidth, src.PixelHeight * 2));
      Rect origToRightLower = new Rect(new Point(src.PixelWidth,src.PixelHeight), new Point(src.PixelWidth * 2, src.PixelHeight * 2));

      WriteableBitmapEx.Blit(dst, orig, src, orig);
      if (flip)
      {
        /*Flip the image horizontally and vertically so when placed in the correct position it 
         *    flows seamlessly into the original image
         */
        WriteableBitmap horizFlipped = WriteableBitmapEx.Flip(src, WriteableBitmapExtensions.FlipMode.Vertical);

        WriteableBitmap vertFlipped = WriteableBitmapEx.Flip(src, WriteableBitmapExtensions.FlipMode.Horizontal);
        WriteableBitmap bothFlipped = WriteableBitmapEx.Flip(vertFlipped, WriteableBitmapExtensions.FlipMode.Vertical);
        
        // The top-right tile takes the copy flipped with FlipMode.Vertical, the bottom-left the
        // copy flipped with FlipMode.Horizontal, and the bottom-right the copy flipped both ways.
        WriteableBitmapEx.Blit(dst, origToRight, horizFlipped, orig); 
        WriteableBitmapEx.Blit(dst, origToLower, vertFlipped, orig);
        WriteableBitmapEx.Blit(dst, origToRightLower, bothFlipped, orig);
      }
      else {
        WriteableBitmapEx.Blit(dst, origToRight, src, orig);
        WriteableBitmapEx.Blit(dst, origToLower, src, orig);
        WriteableBitmapEx.Blit(dst, origToRightLower, src, orig);
      }

      /*After we have blitted the doubled image onto dst we need to set the image back to its
       *      original width or else it will be scaled the further we draw
       */
      if (keepSize)
      {
        // A bilinear resize halves each dimension, so 400x300 returns to 200x150 and the canvas
        // keeps its size, with each tile shrunk to a quarter.
        dst = WriteableBitmapEx.Resize(dst, src.PixelWidth, src.PixelHeight, WriteableBitmapExtensions.Interpolation.Bilinear);
      }
      else
      {
        // Doubling the canvas matches the doubled bitmap; Undo resets it to cOldWidth and
        // cOldHeight.
        theCanvas.Width = theCanvas.Width * 2;
        theCanvas.Height = theCanvas.Height * 2;
      }

      (theCanvas.Children.OfType<Border>().First().Child as Image).Source = dst;

      mainWindow.CreatePreviewBitmap();

      mainWindow.InvokeMemoryImageChanged();
    }

    public void Undo()
    {
      /*Set canvas back to its orginal size and restore the previous image*/
      theCanvas.Width = cOldWidth;
      theCanvas.Height = cOldHeight;
      (theCanvas.Children.OfType<Border>().First().Child as Image).Source = oldImage;

      mainWindow.CreatePreviewBitmap();
      mainWindow.InvokeMemoryImageChanged();
    }
  }
}
