/*
 * Rotates every canvas child that is not in the helper list. It multiplies the second entry of the
 * child's TransformGroup by the rotation matrix, and Undo multiplies by the inverse. Each affected
 * child must carry a TransformGroup whose second child is a MatrixTransform. The first entry,
 * which TranslateCommand changes, is left alone.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;

namespace WpfPaintUtils.PaintCommands
{
  class RotateCommand : IPaintCommand
  {
    List<UIElement> helperShapes;
    Canvas paintCanvas;
    RotateTransform rTransform;

    public RotateCommand (Canvas canvas, RotateTransform rTransform, List<UIElement> helperShapes)
    {
      paintCanvas = canvas;
      this.rTransform = rTransform;
      this.helperShapes = helperShapes;
    }

    public void Execute()
    {
      TransformElements();
    }

    private void TransformElements()
    {

      foreach (UIElement element in paintCanvas.Children)
      {
        if (!helperShapes.Contains(element)) {
          TransformGroup currentTransforms = (element.RenderTransform as TransformGroup);
          /* Apply the rotation to the already existing rotation of each element by multiplying the matrices */
          currentTransforms.Children[1] = new MatrixTransform((currentTransforms.Children[1] as MatrixTransform).Value * rTransform.Value);
          
        }
      }
    }

    private void UndoTransforms()
    {
      foreach (UIElement element in paintCanvas.Children)
      {
        if (!helperShapes.Contains(element)) {
          TransformGroup currentTransforms = (element.RenderTransform as TransformGroup);
          /* Multiplying by the inverted rotation matrix will undo the transformation */
          Matrix reverseMatrix = rTransform.Value;
          // Invert changes only the local copy of the matrix, and a rotation always has an
          // inverse, so 15° becomes -15°.
          reverseMatrix.Invert();
          currentTransforms.Children[1] = new MatrixTransform((currentTransforms.Children[1] as MatrixTransform).Value * reverseMatrix);
          
        }
      }
    }

    public void Undo()
    {
      UndoTransforms();
    }
  }
}
