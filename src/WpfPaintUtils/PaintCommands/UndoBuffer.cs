using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;

namespace WpfPaintUtils.PaintCommands {
  /// <summary>
  /// Represents a command list/undo and redo buffer usable while editing a <see cref="PaintCanvas"/>.
  /// </summary>
  class UndoBuffer {
    /// <summary>
    /// Each list holds at most 30 commands, and the oldest is dropped first.
    /// </summary>
    private int maxUndoBufferSize = 30;
    private int maxRedoBufferSize = 30;

    LinkedList<IPaintCommand> commandList = new LinkedList<IPaintCommand>();		// Command list to implement undo. 
    LinkedList<IPaintCommand> redoCommandList = new LinkedList<IPaintCommand>();// Buffer to implement redo


    /// <summary>
    /// Adds a command to the <see cref="commandList"/>.
    /// </summary>
    /// <param name="command">The <see cref="IPaintCommand"/> to be added to the <see cref="commandList"/>.</param>
    /// <param name="clear">if set to <c>true</c> the <paramref name="command"/> is added to the 
    /// <see cref="commandList"/> and the <see cref="redoCommandList"/> is cleared.</param>
    public void AddCommand(IPaintCommand command, bool clear = true) {
      // Remove oldest command if Max Buffersize is reached
      if (commandList.Count >= maxUndoBufferSize) {
        // At 30 entries the oldest is removed before the new one is added, so the count never
        // exceeds 30.
        commandList.RemoveFirst();
      }     
      commandList.AddLast(command);

      // Redolist is cleared to always overwrite the "redoable actions" with new actions 
      if (clear) {
        redoCommandList.Clear();
      }
    }

    /// <summary>
    /// Restores the furtherst back undone <see cref="IPaintCommand"/> in the <see cref="redoCommandList"/>.
    /// </summary>
    public void RedoCommand() {
      // The redo list must not be empty: Last is null then. Check HasRedoCommands first.
      IPaintCommand command = redoCommandList.Last.Value;
      redoCommandList.RemoveLast();
      command.Execute();
      // Passing clear false keeps the remaining redo entries when the redone command returns to
      // the undo list.
      AddCommand(command, false);
    }

    /// <summary>
    /// Undoes the last <see cref="IPaintCommand"/> in the <see cref="commandList"/>.
    /// </summary>
    public void UndoCommand() {
      if (commandList.Count > 0) {
        // Undo runs before the command moves, so the redo list holds commands in their undone
        // state.
        commandList.Last.Value.Undo();
        //Limit Redolist to max RedoList-size
        if (redoCommandList.Count >= maxRedoBufferSize) {
          redoCommandList.RemoveFirst();
        }
        // Both lists act as stacks, so the last command undone is the first one redone.
        redoCommandList.AddLast(commandList.Last.Value);
        commandList.RemoveLast();
      }
    }


    /// <summary>
    /// Clears the <see cref="commandList"/> and the <see cref="redoCommandList"/>.
    /// </summary>
    public void Clear() {
      commandList.Clear();
      redoCommandList.Clear();
    }

    /// <summary>
    /// Gets a value indicating whether undoable commands are stored in the <see cref="commandList"/>.
    /// </summary>
    /// <value><c>true</c> if undoable commands are stored in the <see cref="commandList"/>; otherwise, <c>false</c>.</value>
    public bool HasUndoCommands {
      get {
        return commandList.Count > 0;
      }
    }

    /// <summary>
    /// Gets a value indicating whether undone commands are stored in the <see cref="redoCommandList"/>.
    /// </summary>
    /// <value><c>true</c> if undone commands are stored in the <see cref="redoCommandList"/>; otherwise, <c>false</c>.</value>
    public bool HasRedoCommands {
      get { return redoCommandList.Count > 0; }
    }



  }//end class
}//end namespace
