/*
 * Moves every canvas child not in the helper list by multiplying the first entry of its
 * TransformGroup by the translation matrix, and undoes the move with the inverse. It uses the same
 * TransformGroup layout as RotateCommand but changes index 0, where that command changes index 1.
 */
using System;
using Match = System.Text.RegularExpressions.Match;
using Regex = System.Text.RegularExpressions.Regex;
using System.Collections.Generic;
using System.Linq;

using System.Windows.Media;
using System.Windows.Controls;
using System.Windows;

namespace WpfPaintUtils.PaintCommands
{
  class TranslateCommand : IPaintCommand
  {
    List<UIElement> helperShapes;
    Canvas paintCanvas;
    TranslateTransform translateTransform;

    MatrixTransform elementRotation;

    public TranslateCommand (Canvas canvas, TranslateTransform translateTransform, List<UIElement> helperShapes)
    {
      paintCanvas = canvas;
      this.helperShapes = helperShapes;
      elementRotation =  (paintCanvas.Children.OfType<Border>().First().RenderTransform as TransformGroup).Children[1] as MatrixTransform;
      elementRotation.Value.Invert();
      this.translateTransform = translateTransform;
    }

    private void TransformElements()
    {
     
      foreach (UIElement element in paintCanvas.Children)
      {
        if (!helperShapes.Contains(element)) {       
          TransformGroup currentTransforms = (element.RenderTransform as TransformGroup);
          // Example: an element at offset (10,5) translated by (3,-2) ends at (13,3).
          currentTransforms.Children[0] = new MatrixTransform((currentTransforms.Children[0] as MatrixTransform).Value * translateTransform.Value);
          
        }
      }
    }

    private void UndoTransforms()
    {
      foreach (UIElement element in paintCanvas.Children)
      {
        if (!helperShapes.Contains(element)) {
          Matrix reverseMatrix = translateTransform.Value;
          // The inverse of (3,-2) is (-3,2), which takes the element from (13,3) back to (10,5);
          // it is recomputed for each element from the same translateTransform.
          reverseMatrix.Invert();
          TransformGroup currentTransforms = (element.RenderTransform as TransformGroup);
          currentTransforms.Children[0] = new MatrixTransform((currentTransforms.Children[0] as MatrixTransform).Value * reverseMatrix);
          
        }
      }
    }

    public void Execute(){
      TransformElements();
    }

    public void Undo()
    {
      UndoTransforms();
    }
  }
}
