/*
 * Handles mouse input for the line tool. A left press records the start point, mouse moves redraw
 * a translucent preview line on a separate preview image, and release draws the real line through
 * a DrawLineCommand that is executed and added to the undo buffer. A right press while drawing,
 * cleanup, or re-entering without the left button held cancels the line and clears the preview.
 * Brush size and colour come from the constructor or PaintOptionsChanged and apply to the next
 * line.
 */
using WpfPaintUtils.PaintCommands;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using System.Windows.Media;
using System.Windows.Media.Imaging;
using GraphicsUtilities.WriteableBitmapUtils;

namespace WpfPaintUtils.States
{
  class DrawLineState : IState, IDrawState
  {
    #region internal variables
    UndoBuffer commandList;
    Color brushColor;
    double brushSize;
    Image drawingImage;
    Image previewImage;

    Point lineStart;
    /// <summary>
    /// True between a left press and the release or an abort; the handlers check it first.
    /// </summary>
    bool paintingStarted;

    #endregion


    public DrawLineState(UndoBuffer commandList, Image drawingImage, Image previewImage, double brushSize, Color brushColor)
    {
      this.commandList = commandList;
      this.brushColor = brushColor;
      this.brushSize = brushSize;
      this.drawingImage = drawingImage;
      this.previewImage = previewImage;
    }

    public void HandleMouseDownEvent(MouseEventArgs e)
    {
      // A second press while a line is already started only matters if the right button is down,
      // which cancels the line.
      if (!paintingStarted && e.LeftButton == MouseButtonState.Pressed)
      {
        this.lineStart = e.GetPosition(this.drawingImage);
        paintingStarted = true;
      }
      else if (paintingStarted && e.RightButton == MouseButtonState.Pressed)
      {
        this.AbortDrawing();
      }
    }

    public void HandleMouseUpEvent(MouseEventArgs e)
    {
      if (!paintingStarted) { return; }
      // Positions are relative to drawingImage, so the line is in that image's coordinates.
      Point lineEnd = e.GetPosition(this.drawingImage);
      (this.previewImage.Source as WriteableBitmap).Clear();
      IPaintCommand myCommand = new DrawLineCommand(new LineGeometry(this.lineStart, lineEnd), this.drawingImage, this.brushSize, this.brushColor);
      // DrawLineCommand saves its undo diff only during Execute, so it must run before the command
      // is added.
      myCommand.Execute();
      commandList.AddCommand(myCommand, true);
      this.paintingStarted = false;
    }

    public void HandleMouseMoveEvent(MouseEventArgs e)
    {
      if (!paintingStarted) { return; }
      Point lineEnd = e.GetPosition(this.drawingImage);

      (this.previewImage.Source as WriteableBitmap).Clear();
      (this.previewImage.Source as WriteableBitmap).DrawLine(this.lineStart, lineEnd, (int)this.brushSize, Color.FromArgb(125, 0, 0, 0));
    }

    private void AbortDrawing()
    {
      (this.previewImage.Source as WriteableBitmap).Clear();
      this.paintingStarted = false;
    }

    public void HandleSizeChangedEvent(SizeChangedEventArgs e) { ; }

    public void PaintOptionsChanged(double brushSize, Color brushColor)
    {
      this.brushSize = brushSize;
      this.brushColor = brushColor;
    }

    public void HandleMouseLeaveEvent(MouseEventArgs e)
    {
      ;
    }

    public void CleanUpState()
    {
      this.AbortDrawing();
    }

    public void HandleMouseEnterEvent(MouseEventArgs e)
    {
      if (this.paintingStarted)
      {
        // The button was released outside the control, so the line is abandoned instead of ending
        // at the entry point.
        if (e.LeftButton != MouseButtonState.Pressed)
        {
          this.AbortDrawing();
        }
      }
    }
  }
}
