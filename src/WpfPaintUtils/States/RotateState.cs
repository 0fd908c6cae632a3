using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Shapes;

using WpfPaintUtils.PaintCommands;

using WpfPaintUtils.Windows;

namespace WpfPaintUtils.States {
  /// <summary>
  /// Represents the state in which subelements of the canvas can be rotated.
  /// </summary>
  class RotateState : IState,INotifyPropertyChanged {
    UndoBuffer commandList;
    Canvas drawingCanvas;
    List<UIElement> helperShapes;

    Point rotationCenter;
    RotateTransform rTransform;
    Point start;
    PaintWindow mainWindow;
    double rotationAngle;

    bool rotating;
    Image rotationPreview;
    Border rotationPreviewBorder;
    bool rotationPaused;

    public double RotationAngle {
      get { return rotationAngle; }
      set { 
        rotationAngle = value;
        if (PropertyChanged != null) {
          PropertyChanged(this, new PropertyChangedEventArgs("RotationAngle"));
        }
      }
    }
    /// <summary>
    /// Only the flag changes here; no preview is added or removed.
    /// </summary>
    public bool Rotating { 
      get{ return this.rotating;} 
      set { 
        this.rotating = value;
      }
    }

    /// <summary>
    /// Half-width of the red square marking the rotation center, so 3 gives a 6×6 square.
    /// </summary>
    double rotationCenterSize = 3;


    /// <summary>
    /// Initializes a new instance of the <see cref="RotateState"/> class.
    /// </summary>
    /// <param name="commandList">The command list/undo buffer used for editing.</param>
    /// <param name="drawingCanvas">The drawing canvas whose subelements are to be rotated.</param>
    /// <param name="helperShapes">The helper shapes which are used for determining rotation center etc.</param>
    /// <param name="mainWindow">The main window containing the <see cref="PaintCanvas"/>.</param>
    public RotateState(UndoBuffer commandList, Canvas drawingCanvas, List<UIElement> helperShapes, PaintWindow mainWindow) {
      this.helperShapes = helperShapes;
      this.drawingCanvas = drawingCanvas;
      this.commandList = commandList;

      this.rTransform = new RotateTransform();

      // The center starts mid-canvas, e.g. a 400×300 canvas gives (200,150).
      this.rotationCenter = new Point(drawingCanvas.Width / 2, drawingCanvas.Height / 2);
      PositionRotationCenter();

      rotationPreviewBorder = new Border();
      rotationPreview = new Image();
      rotationPreview.Opacity = 0.5;
      rotationPreviewBorder.BorderThickness = new Thickness(0.5);

      rotationPreviewBorder.Child = rotationPreview;

      this.mainWindow = mainWindow;
    }

    /// <summary>
    /// Initializes a new rotation to make a preview and thus the top layers memory image is only read once.
    /// </summary>
    /// <param name="initial">The start point of the rotation.</param>
    public void BeginRotationPreview(Point initial) {

      // The guard keeps the preview border from being added twice. WPF throws when an element that
      // already has a parent is added again.
      if( rotating ) { return;}
      rotating = true;

      drawingCanvas.Children.Add(rotationPreviewBorder);

      // The preview copies the image's transform so it lines up with it. Later steps cast this to
      // a TransformGroup and need a MatrixTransform at index 1.
      rotationPreviewBorder.RenderTransform = drawingCanvas.Children.OfType<Border>().First().RenderTransform.Clone();

      this.start = initial;
      rotationAngle = 0;
      // Reset to identity, so the first UndoPreviewTransform removes nothing.
      rTransform = new RotateTransform();

      var source = (drawingCanvas.Children.OfType<Border>().First().Child as Image).Source as System.Windows.Media.Imaging.WriteableBitmap;
      // The image is cloned once per rotation; the mouse moves only change the transform.
      rotationPreview.Source = source.Clone();
    }

    #region States_Rotation_MouseHandling
    /// <include file='InterfaceDoc.xml' path='doc/members[@name="States_Rotation"]/HandleMouseDownEvent/*'/>
    public void HandleMouseDownEvent(MouseEventArgs e) {
      // Set rotation center on RMB:
      if (e.RightButton == MouseButtonState.Pressed && !rotating) {
        // The center can only move while no rotation runs, so the preview always turns about one
        // point.
        this.rotationCenter = e.GetPosition(drawingCanvas);
        PositionRotationCenter();
        return;
      }

      // Resume rotation on LMB when rotationPaused
      if (e.LeftButton == MouseButtonState.Pressed && rotationPaused) {
        // Must come before the end-rotation branch, or a left click while paused would end the
        // rotation instead of resuming it.
        rotationPaused = false;
        // start is reset, so the movement made while paused adds no angle.
        this.start = e.GetPosition(drawingCanvas);
        return;
      }

      // Start rotation on LMB:
      if (e.LeftButton == MouseButtonState.Pressed && !rotating) {
        BeginRotationPreview(e.GetPosition(drawingCanvas));
        return;
      }

      // End rotation on second LMB:
      if (e.LeftButton == MouseButtonState.Pressed && rotating) {
        EndRotation();
        return;
      }

      // Pause rotation on RMB:
      if (e.RightButton == MouseButtonState.Pressed && rotating && !rotationPaused) {
        rotationPaused = true;
        return;
      }

      // Abort rotation on second RMB:
      if (e.RightButton == MouseButtonState.Pressed && rotating && rotationPaused) {
        AbortRotation();
        return;
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the rotation is paused.
    /// </summary>
    /// <value><c>true</c> if rotation paused; otherwise, <c>false</c>.</value>
    public bool RotationPaused {  
      get {
        return rotationPaused;
      }
      set {
        rotationPaused = value;
      }
    }
    
    /// <include file='InterfaceDoc.xml' path='doc/members[@name="States_Rotation"]/HandleMouseUpEvent/*'/>
    public void HandleMouseUpEvent(MouseEventArgs e) {
      //End goes on second LMB
    }

    /// <summary>
    /// Ends an active rotation (rotationPreview) and send RotationCommand to the commandList.
    /// </summary>
    public void EndRotation() {

      if (!rotating) { return; }

      // rTransform holds only the latest angle's rotation about the current center.
      var rotCommand = new RotateCommand(drawingCanvas, rTransform, helperShapes);

      // The preview is removed before the command runs on the real elements.
      drawingCanvas.Children.Remove(rotationPreviewBorder);
      rotCommand.Execute();

      // Added with the default clear, so any redo entries are dropped.
      commandList.AddCommand(rotCommand);

      this.rotating = false;
      this.rotationPaused = false;
      // Set through the property so listeners see the reset to 0.
      this.RotationAngle = 0;

      mainWindow.InvokeMemoryImageChanged();
    }

    /// <summary>
    /// Sets the the angle of the RotationPreview.
    /// </summary>
    /// <param name="angle">The angle to rotate the subelements.</param>
    public void Rotate(double angle) {
      RotationAngle = angle;
      CreatePreviewTransform(rotationAngle);
    }

    /// <include file='InterfaceDoc.xml' path='doc/members[@name="States_Rotation"]/HandleMouseMoveEvent/*'/>
    public void HandleMouseMoveEvent(System.Windows.Input.MouseEventArgs e) {
      if (!rotating || rotationPaused) { return;}

      var end = e.GetPosition(drawingCanvas);

      var deltaV = start - end;
      // The angle changes by the pointer's travel in pixels, read as degrees. Moving down makes it
      // negative: from (100,100) to (103,104) is 5 px down, so the angle drops by 5.
      var delta = deltaV.Length;
      // Is above or below start:
      if ( start.Y < end.Y) {
        delta = -delta;
      }

      Rotate(rotationAngle + delta);
      // start follows the pointer, so each event adds only its own step.
      start = end;
    }

    /// <include file='InterfaceDoc.xml' path='doc/members[@name="State"]/HandleMouseEnterEvent/*'/>
    public void HandleMouseEnterEvent(System.Windows.Input.MouseEventArgs e) {
      // Does nothing.
    }

    /// <include file='InterfaceDoc.xml' path='doc/members[@name="States_Rotation"]/HandleMouseLeaveEvent/*'/>
    public void HandleMouseLeaveEvent(System.Windows.Input.MouseEventArgs e) {
      if (rotating) {
        // Leaving pauses the rotation; a left click inside resumes it from the new point.
        rotationPaused = true;
      }
    }
    #endregion



    /// <summary>
    /// Aborts the rotation. No rotationCommand is issued.
    /// </summary>
    public void AbortRotation() {

      // No command is added, so an aborted rotation never reaches the undo buffer.
      drawingCanvas.Children.Remove(rotationPreviewBorder);

      rotating = false;
      rotationPaused = false;
    }

    /// <summary>
    /// Creates a the RenderTransform of the RotationPreview at a certain angle and applies it.
    /// </summary>
    /// <param name="angle">The angle to rotate the subelements.</param>
    private void CreatePreviewTransform(double angle) {

      // The previous rotation is removed before the new one is applied, so angles do not pile up.
      // Going from 10° to 15° multiplies by the inverse of 10°, then by 15°.
      UndoPreviewTransform();

      rTransform = new RotateTransform(angle, rotationCenter.X, rotationCenter.Y);

      PreviewTransformElement();
    }

    /// <summary>
    /// Undoes the PreviewTransform of the rotation.
    /// </summary>
    private void UndoPreviewTransform() {
      var group = rotationPreviewBorder.RenderTransform as TransformGroup;
      var inv = rTransform.Value;
      inv.Invert();
      // The inverse is multiplied on the right, matching how PreviewTransformElement appended
      // rTransform.
      group.Children[1] = new MatrixTransform((group.Children[1] as MatrixTransform).Value * inv);
    }


    /// <summary>
    /// Applies the RotateTransform to the RotationPreview.
    /// </summary>
    private void PreviewTransformElement() {
      var group = rotationPreviewBorder.RenderTransform as TransformGroup;
      group.Children[1] = new MatrixTransform((group.Children[1] as MatrixTransform).Value * rTransform.Value);
    }

    /// <summary>
    /// Creates the Polygon for the rotation center.
    /// </summary>
    private void PositionRotationCenter() {
      // helperShapes[0] must be a Polygon, or the cast gives null.
      var shape = helperShapes[0] as Polygon;

      shape.Fill = Brushes.Red;

      // Corners of a square about the center: (200,150) with size 3 spans (197,147) to (203,153).
      shape.Points = new PointCollection { 
    rotationCenter + new Vector(-rotationCenterSize,rotationCenterSize) ,
    rotationCenter + new Vector(rotationCenterSize,rotationCenterSize) ,
    rotationCenter + new Vector(rotationCenterSize,-rotationCenterSize) ,
    rotationCenter + new Vector(-rotationCenterSize,-rotationCenterSize)};
    }

    /// <include file='InterfaceDoc.xml' path='doc/members[@name="States_Rotation"]/HandleSizeChangedEvent/*'/>
    public void HandleSizeChangedEvent(SizeChangedEventArgs e) {
      // A resize moves the center back to the middle and drops any center chosen by right-click.
      this.rotationCenter = new Point(e.NewSize.Width / 2, e.NewSize.Height / 2);
      PositionRotationCenter();
    }


    /// <include file='../States/InterfaceDoc.xml' path='doc/members[@name="State"]/CleanUpState/*'/>
    public void CleanUpState() {
      // Switching tools throws away an unfinished rotation instead of committing it.
      AbortRotation();
    }


    public event PropertyChangedEventHandler PropertyChanged;
  }
}
