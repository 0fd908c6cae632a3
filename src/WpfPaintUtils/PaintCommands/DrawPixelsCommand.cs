/*
 * Records a freehand stroke that DrawPixelsState has already painted, so the constructor does the
 * work by diffing the current bitmap against the pre-stroke original. Undo writes that diff back,
 * then diffs against a clone of the drawn state to capture the stroke pixels. A later Execute
 * reapplies those, while the first Execute changes nothing because the stroke is already on
 * screen.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Controls;

using GraphicsUtilities.WriteableBitmapUtils;

namespace WpfPaintUtils.PaintCommands
{
  class DrawPixelsCommand : IPaintCommand
  {
    Image drawingImage;
    Dictionary<int, int> pixelDifferenceImage;
    Dictionary<int, int> strokePixels;

    public DrawPixelsCommand(Image drawingImage, WriteableBitmap original)
    {
      this.drawingImage = drawingImage;
      pixelDifferenceImage = (this.drawingImage.Source as WriteableBitmap).ComputePixelDifference(original);
    }

    public void Execute()
    {
      //we already drew on to drawingImage before, unless Undo took the stroke away
      if (strokePixels != null)
        (drawingImage.Source as WriteableBitmap).RestorePixelDifference(strokePixels);
    }

    public void Undo()
    {
      WriteableBitmap bitmap = (drawingImage.Source as WriteableBitmap);
      // Cloned before restoring, so the following diff can recover the stroke for a redo.
      WriteableBitmap drawn = bitmap.Clone();

      bitmap.RestorePixelDifference(pixelDifferenceImage);
      strokePixels = bitmap.ComputePixelDifference(drawn);
    }
  }
}
