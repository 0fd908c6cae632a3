/*
 * Flood-fills from a point on a WriteableBitmap with a given colour and tolerance, changing that
 * bitmap in place. Execute clones it first and diffs afterwards, so Undo restores only the pixels
 * the fill changed.
 */
using System.Collections.Generic;

using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Windows.Controls;
using GraphicsUtilities.WriteableBitmapUtils;

namespace WpfPaintUtils.PaintCommands
{
  class FillCommand : IPaintCommand
  {
    WriteableBitmap texture;
    Point targetPos;
    Color brushColor;
    Dictionary<int, int> pixelDifferenceImage;
    /// <summary>
    /// Passed unchanged to FloodFill; FillState supplies it from its Tolerance property.
    /// </summary>
    int tolerance;

    public FillCommand(WriteableBitmap drawingImage, Point targetPos, Color brushColor, int tolerance)
    {
      this.texture = drawingImage;
      this.targetPos = targetPos;
      this.brushColor = brushColor;
      this.tolerance = tolerance;
    }

    public void Execute()
    {
      WriteableBitmap bitmapcopy = this.texture.Clone();
      this.texture.FloodFill(targetPos, brushColor, tolerance);
      pixelDifferenceImage = this.texture.ComputePixelDifference(bitmapcopy);            
    }

    public void Undo()
    {
      texture.RestorePixelDifference(pixelDifferenceImage);
    }    
  }
}
