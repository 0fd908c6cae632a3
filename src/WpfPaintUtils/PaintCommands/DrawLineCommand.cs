/*
 * Draws a straight line of a given width and colour onto an Image's WriteableBitmap and keeps only
 * the changed pixels for undo. Execute clones the bitmap, draws, then diffs the result against the
 * clone. Undo restores the pixels held in that diff.
 */
using System.Collections.Generic;

using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using GraphicsUtilities.WriteableBitmapUtils;

namespace WpfPaintUtils.PaintCommands
{
  class DrawLineCommand : IPaintCommand
  {
    LineGeometry line;
    double width;
    Color finalColor;
    Image theImage;
    Dictionary<int, int> pixelDifferenceImage;

    public DrawLineCommand(LineGeometry line, Image theImage,  double width, Color color)
    {
      this.theImage = theImage;
      this.line = line;
      this.width = width;
      this.finalColor = color;
    }

    public void Execute()
    {
      WriteableBitmap bitmapcopy = ((theImage.Source as WriteableBitmap).Clone());
      (theImage.Source as WriteableBitmap).DrawLine(line.StartPoint, line.EndPoint, (int)width, finalColor);
      pixelDifferenceImage = (theImage.Source as WriteableBitmap).ComputePixelDifference(bitmapcopy);
    }

    public void Undo()
    {
      (theImage.Source as WriteableBitmap).RestorePixelDifference(pixelDifferenceImage);
    }
  }
}
