/*
 * Builds a storyboard in the constructor that moves the window's image border along a straight
 * path from (0,0) to (0,100) over three seconds. Execute plays it and Undo stops it. The animation
 * writes the Matrix of the second child of the border's TransformGroup, so that group and that
 * MatrixTransform must exist before the storyboard begins. Every clock tick raises the window's
 * memory-image-changed notification.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Controls;

using WpfPaintUtils.Windows;

namespace WpfPaintUtils.PaintCommands
{
  public class AnimateCommand : IPaintCommand
  {
    PaintWindow pw;
    Storyboard sb = new Storyboard();

    public AnimateCommand(PaintWindow pw)
    {
      this.pw = pw;
      
      // Three iterations, with AutoReverse set here and again on the animation, so each pass runs
      // out along the path and back.
      sb.RepeatBehavior = new RepeatBehavior(3);
      sb.AutoReverse = true;
      
      PathGeometry myPath = new PathGeometry();
      PathFigure figure = new PathFigure();
      
      figure.StartPoint = new Point(0, 0);
      figure.Segments.Add(new LineSegment(){ Point = new Point(0, 100)});
      myPath.Figures.Add(figure);
      // Freezing makes the geometry read-only so the animation can share it.
      myPath.Freeze();
      
      MatrixAnimationUsingPath moveAnim = new MatrixAnimationUsingPath();
      moveAnim.PathGeometry = myPath;
      moveAnim.Duration = TimeSpan.FromSeconds(3);
      moveAnim.AutoReverse = true;
      
      sb.Children.Add(moveAnim);
      
      Storyboard.SetTarget(moveAnim, pw.imageBorder);
      // Index 1 is the same slot RotateCommand multiplies into, so while the storyboard runs this
      // animation drives that matrix.
      Storyboard.SetTargetProperty(moveAnim, new PropertyPath("(Border.RenderTransform).(TransformGroup.Children)[1].(MatrixTransform.Matrix)"));
      
      sb.CurrentTimeInvalidated += new EventHandler(AnimationUpdated);
      
    }

    void AnimationUpdated (object sender, EventArgs e)
    {
      pw.InvokeMemoryImageChanged();
    }

    public void Execute()
    {
      sb.Begin();
    }


    public void Undo()
    {
      sb.Stop();
    }
  }
}
