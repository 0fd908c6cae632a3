/*
 * Handles mouse input for the fill tool. Each mouse press creates a FillCommand at the pointer
 * position on the current bitmap, with the stored colour and tolerance, then executes it and adds
 * it to the undo buffer. The other mouse, size and cleanup handlers do nothing, and
 * PaintOptionsChanged ignores brush size.
 */
using WpfPaintUtils.PaintCommands;

using System.Windows.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using GraphicsUtilities.WriteableBitmapUtils;

namespace WpfPaintUtils.States
{
  class FillState : IDrawState, IState
  {
    UndoBuffer undoBuffer;
    Image drawingImage;
    Color brushColor;
    /// <summary>
    /// Not set by the constructor, so it stays 0 until Tolerance is assigned.
    /// </summary>
    int tolerance;

    public int Tolerance
    { 
        get 
        {
          return tolerance;
        } 
        set
        {
            tolerance = value;
        }
    }

    public FillState(UndoBuffer undoBuffer, Image image, Color brushColor)
    {
      this.undoBuffer = undoBuffer;
      this.drawingImage = image;
      this.brushColor = brushColor;
    }

    public void HandleMouseDownEvent(System.Windows.Input.MouseEventArgs e)
    {
      // The bitmap is read from the image source at press time, so whichever bitmap another tool
      // or command has swapped in is the one filled.
      IPaintCommand fill = new FillCommand(this.drawingImage.Source as WriteableBitmap, e.GetPosition(this.drawingImage), this.brushColor, tolerance);

      fill.Execute();
      // Added only after Execute, because FillCommand records its undo diff while executing.
      undoBuffer.AddCommand(fill, true);
    }

    public void HandleMouseUpEvent(System.Windows.Input.MouseEventArgs e)
    {
      ;
    }

    public void HandleMouseMoveEvent(System.Windows.Input.MouseEventArgs e)
    {
      ;
    }

    public void HandleMouseLeaveEvent(System.Windows.Input.MouseEventArgs e)
    {
      ;
    }

    public void HandleMouseEnterEvent(System.Windows.Input.MouseEventArgs e)
    {
      ;
    }

    public void HandleSizeChangedEvent(SizeChangedEventArgs e)
    {
      ;
    }

    public void CleanUpState()
    {
      ;
    }

    public void PaintOptionsChanged(double brushSize, Color brushColor)
    {
      this.brushColor = brushColor;
    }
  }
}
