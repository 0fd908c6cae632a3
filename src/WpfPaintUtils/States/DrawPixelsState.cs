/*
 * Handles freehand painting. A mouse press keeps the current bitmap as the original, replaces the
 * image source with a clone, and stamps filled ellipses at each pointer position until the stroke
 * ends. The stroke ends on mouse up, or on re-entry with the left button already released. Either
 * way a DrawPixelsCommand is built from the painted clone and the untouched original, so its diff
 * holds exactly the stroke, then it is executed and added to the undo buffer.
 */
using WpfPaintUtils.PaintCommands;

using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using GraphicsUtilities.WriteableBitmapUtils;

namespace WpfPaintUtils.States
{
  class DrawPixelsState : IState, IDrawState
  {
    UndoBuffer commandList;
    Image drawingImage;
    Color brushColor;
    double brushSize;
    WriteableBitmap original;
    /// <summary>
    /// Set from press to release, so a second press cannot start a new stroke over the current one.
    /// </summary>
    bool drawing;

    public DrawPixelsState(UndoBuffer commandList, Image drawingImage, double brushSize, Color brushColor)
    {
      this.commandList = commandList;
      this.brushColor = brushColor;
      this.brushSize = brushSize;
      this.drawingImage = drawingImage;
      this.original = this.drawingImage.Source as WriteableBitmap;
    }

    public void HandleMouseDownEvent(MouseEventArgs e)
    {
      if (this.drawing)
      {
        return;
      }

      // Reread on each press, so the baseline includes earlier strokes and any undo or redo.
      this.original = this.drawingImage.Source as WriteableBitmap;

      // Painting goes to this clone while the original stays unchanged as the baseline for the
      // diff.
      this.drawingImage.Source = this.original.Clone();

      drawing = true;
      PaintPixels(e);
    }

    private void PaintPixels(MouseEventArgs e)
    {
      WriteableBitmap bitmap = this.drawingImage.Source as WriteableBitmap;
      Point pos = e.GetPosition(this.drawingImage);
      // FillEllipseCentered takes radii, so a 4.7 brush becomes radius 4, a circle about 9 pixels
      // across centred on the pointer.
      bitmap.FillEllipseCentered((int)pos.X, (int)pos.Y, (int)brushSize, (int)brushSize, brushColor);
    }

    public void HandleMouseLeaveEvent(MouseEventArgs e)
    {
    }

    public void HandleMouseUpEvent(MouseEventArgs e)
    {
      if (!this.drawing)
      {
        return;
      }

      this.drawing = false;
      IPaintCommand newCommand = new DrawPixelsCommand(this.drawingImage, this.original);
      // On this first run Execute leaves the bitmap alone, because the command's strokePixels is
      // still null.
      newCommand.Execute();
      commandList.AddCommand(newCommand, true);
    }

    public void HandleMouseMoveEvent(MouseEventArgs e)
    {
      if (this.drawing)
      {
        PaintPixels(e);
      }
    }

    public void HandleSizeChangedEvent(SizeChangedEventArgs e)
    {
    }

    public void PaintOptionsChanged(double brushSize, Color brushColor)
    {
      this.brushSize = brushSize;
      this.brushColor = brushColor;
    }

    public void CleanUpState()
    {
    }

    public void HandleMouseEnterEvent(MouseEventArgs e)
    {
      // Finishes the stroke when the button was released outside the control, with the same steps
      // as HandleMouseUpEvent.
      if (e.MouseDevice.LeftButton != MouseButtonState.Pressed && this.drawing)
      {
        this.drawing = false;
        IPaintCommand newCommand = new DrawPixelsCommand(this.drawingImage, this.original);
        newCommand.Execute();
        commandList.AddCommand(newCommand, true);
      }
    }
  }
}
