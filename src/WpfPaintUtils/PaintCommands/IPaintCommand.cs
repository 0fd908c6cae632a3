namespace WpfPaintUtils.PaintCommands
{
  /// <summary>
  /// A change to the painting that can be undone and done again.
  /// </summary>
  public interface IPaintCommand
  {
    /// <summary>
    /// Applies the change; it may run again after Undo as a redo.
    /// </summary>
    void Execute();

    /// <summary>
    /// Reverts what the last Execute did.
    /// </summary>
    void Undo();
  }
}
