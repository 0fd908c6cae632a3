using System.Windows;
using System.Windows.Input;

namespace WpfPaintUtils.States
{
  /// <summary>
  /// A tool of the paint window: the canvas hands it the mouse events.
  /// </summary>
  interface IState
  {
    /// <summary>
    /// Each tool keeps its own mouse state; a tool with nothing to do leaves a handler empty.
    /// </summary>
    void HandleMouseDownEvent(MouseEventArgs e);

    void HandleMouseUpEvent(MouseEventArgs e);

    void HandleMouseMoveEvent(MouseEventArgs e);

    void HandleMouseLeaveEvent(MouseEventArgs e);

    void HandleMouseEnterEvent(MouseEventArgs e);

    /// <summary>
    /// RotateState re-centres its rotation point on this notice.
    /// </summary>
    void HandleSizeChangedEvent(SizeChangedEventArgs e);

    /// <summary>Ends what the tool has begun, before another tool takes over.</summary>
    void CleanUpState();
  }
}
