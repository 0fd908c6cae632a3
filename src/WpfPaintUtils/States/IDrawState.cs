using System.Windows.Media;

namespace WpfPaintUtils.States
{
  /// <summary>
  /// A tool that paints with the brush options.
  /// </summary>
  interface IDrawState
  {
    /// <summary>
    /// Called when the brush changes; later strokes use the new size and color.
    /// </summary>
    void PaintOptionsChanged(double brushSize, Color brushColor);
  }
}
