using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows;
using System.Windows.Media;

using WpfPaintUtils.PaintCommands;


namespace WpfPaintUtils.States {
  /// <summary>
  /// Represents the state in which subelements of the canvas can be translated.
  /// </summary>
  class TranslateState : IState {
    /// <summary>
    /// Undo buffer that receives one TranslateCommand per completed drag.
    /// </summary>
    UndoBuffer commandList;
    Point translationStart;
    /// <summary>
    /// The drawing canvas which uses this <see cref="TranslateState"/>.
    /// </summary>
    Canvas drawingCanvas;

    /// <summary>
    /// Translation of the current drag, expressed in the element's unrotated coordinates. It stays
    /// identity until the first mouse move.
    /// </summary>
    TranslateTransform translateTransform;
    /// <summary>
    /// Read-only here: it is only used to map the drag vector back through the inverse rotation.
    /// </summary>
    MatrixTransform elementRotation;  //needed so that the translation is applied using the rotated coordinate system

    /// <summary>
    /// Last drag vector after the inverse rotation, as stored in translateTransform.
    /// </summary>
    Vector translation;
    List<UIElement> helperShapes;

    /// <summary>
    /// True from mouse down until mouse up or abort. While true, the preview border is a child of
    /// the canvas.
    /// </summary>
    bool translating;
    Border translationPreviewBorder;
    Image translationPreview;

    /// <summary>
    /// Initializes a new instance of the <see cref="TranslateState"/> class.
    /// </summary>
    /// <param name="commandList">The command list/undo buffer to be used by this state.</param>
    /// <param name="drawingCanvas">The drawing canvas which uses this <see cref="TranslateState"/>.</param>
    /// <param name="helperShapes">The helper shapes which are used while editing the shapes.</param>
    public TranslateState(UndoBuffer commandList, Canvas drawingCanvas, List<UIElement> helperShapes) {
      // Needs the first Border on the canvas to carry a TransformGroup whose Children[1] is a
      // MatrixTransform, as ResetImageEnvironment sets up. With no Border, First() throws.
      elementRotation = ((drawingCanvas.Children.OfType<Border>().First().RenderTransform as TransformGroup).Children[1]) as MatrixTransform;

      this.drawingCanvas = drawingCanvas;
      this.commandList = commandList;

      this.helperShapes = helperShapes;

      // The preview border is built once and reused; every drag re-adds it to the canvas.
      translationPreviewBorder = new Border();
      translationPreviewBorder.BorderThickness = new Thickness(0.5);
      translationPreview = new Image();
      translationPreviewBorder.Child = translationPreview;
      translationPreview.Opacity = 0.5;
    }

    #region TranslateModifier_MouseHandling
    /// <include file='InterfaceDoc.xml' path='doc/members[@name="States_Translation"]/HandleMouseDownEvent/*'/>
    public void HandleMouseDownEvent(System.Windows.Input.MouseEventArgs e) {
      // A press during a drag does not move the start point or re-add the preview.
      if (!translating) {
        translationStart = e.GetPosition(drawingCanvas);
        // Identity, so the first UndoPreviewTransformElement call removes nothing.
        this.translateTransform = new TranslateTransform();
        translating = true;

        var source = (drawingCanvas.Children.OfType<Border>().First().Child as Image).Source as System.Windows.Media.Imaging.WriteableBitmap;
        // The clone keeps the preview fixed while the real bitmap is edited.
        translationPreview.Source = source.Clone();

        // Cloning the live transform puts the preview exactly over the element. Later edits to
        // Children[0] then touch only the copy.
        translationPreviewBorder.RenderTransform = drawingCanvas.Children.OfType<Border>().First().RenderTransform.Clone();
        drawingCanvas.Children.Add(translationPreviewBorder);
      }

      // This also runs right after a right-button press starts a drag, so a right click when idle
      // adds the preview and removes it at once.
      if (translating && e.RightButton == MouseButtonState.Pressed) {
        AbortTranslation();
      }
    }

    /// <include file='InterfaceDoc.xml' path='doc/members[@name="States_Translation"]/HandleMouseUpEvent/*'/>
    public void HandleMouseUpEvent(System.Windows.Input.MouseEventArgs e) {
      if (!translating) { return; }

      // A click with no move still commits an identity translation to the undo buffer.
      var command = new TranslateCommand(drawingCanvas, translateTransform, helperShapes);
      command.Execute();

      commandList.AddCommand(command);
      translating = false;

      drawingCanvas.Children.Remove(translationPreviewBorder);
    }

    /// <include file='InterfaceDoc.xml' path='doc/members[@name="States_Translation"]/HandleMouseMoveEvent/*'/>
    public void HandleMouseMoveEvent(System.Windows.Input.MouseEventArgs e) {
      if (!translating) { return; }

      var end = e.GetPosition(drawingCanvas);
      // Negated on the next line, so the value passed is end minus start. Example: start (10,10)
      // and end (30,15) give (20,5).
      var translation = translationStart - end;

      CreatePreviewTransform(-translation);
    }

    /// <include file='InterfaceDoc.xml' path='doc/members[@name="State"]/HandleMouseEnterEvent/*'/>
    public void HandleMouseEnterEvent(System.Windows.Input.MouseEventArgs e) {
      // Begin new translation with unacknoledged LMB release outside of drawingCanvas
      if (translating && e.LeftButton == MouseButtonState.Released) {
        AbortTranslation();
      }
    }

    public void HandleMouseLeaveEvent(System.Windows.Input.MouseEventArgs e) {
    //Used for rotation instead
    }
    #endregion

    /// <summary>
    /// Aborts the translation. 
    /// </summary>
    private void AbortTranslation() {
      translating = false;
      drawingCanvas.Children.Remove(translationPreviewBorder);
    }

    /// <summary>
    /// Creates a the RenderTransform of the translationPreview of a certain translation and applies it.
    /// </summary>
    /// <param name="translation">The translation vector.</param>
    private void CreatePreviewTransform(Vector translation) {

      // PreviewTransformElement multiplies onto Children[0], so the previous move's offset must
      // come off first. Otherwise the offsets of every move would add up.
      UndoPreviewTransformElement();

      // Matrix is a struct, so Invert changes only this copy. A rotation matrix that cannot be
      // inverted makes Invert throw.
      var inv = elementRotation.Value;
      inv.Invert();

      // Children[0] is applied before the rotation in Children[1], so the screen vector is mapped
      // through the inverse rotation first. Example: at 90°, a drag of (20,0) is stored as
      // (0,-20). Transforming a Vector ignores the matrix offset.
      this.translation = inv.Transform(translation);
      this.translateTransform = new TranslateTransform(this.translation.X, this.translation.Y);

      PreviewTransformElement();
    }

    /// <summary>
    /// Applies the TranslateTransform to the RenderTransform the translationPreview.
    /// </summary>
    private void PreviewTransformElement() {
      var group = translationPreviewBorder.RenderTransform as TransformGroup;
      // The translation is appended after the existing Children[0] matrix, and a new
      // MatrixTransform replaces the old one.
      group.Children[0] = new MatrixTransform((group.Children[0] as MatrixTransform).Value * translateTransform.Value);

    }

    /// <summary>
    /// Undoes the RenderTransform on the translationPreviewer.
    /// </summary>
    private void UndoPreviewTransformElement() {

      // Inverse of the offset applied by the last preview step, so Children[0] returns to its
      // value before that step.
      var inv = translateTransform.Value;
      inv.Invert();

      var group = translationPreviewBorder.RenderTransform as TransformGroup;
      group.Children[0] = new MatrixTransform((group.Children[0] as MatrixTransform).Value * inv);
    }

    /// <include file='InterfaceDoc.xml' path='doc/members[@name="States_Translation"]/HandleSizeChangedEvent/*'/>
    public void HandleSizeChangedEvent(SizeChangedEventArgs e) {
      //Do nothing
    }

    /// <include file='InterfaceDoc.xml' path='doc/members[@name="State"]/CleanUpState/*'/>
    public void CleanUpState() {
      // Removes any preview left behind when the tool is switched mid-drag.
      AbortTranslation();
    }
  }
}
