/*
 * Checks the undo buffer's call order, that a new command discards redo history, that it copes
 * with a command clearing it during redo, and that it keeps at most thirty commands. The commands
 * write to a shared log so the exact order of calls can be compared.
 */
using System.Collections.Generic;
using WpfPaintUtils.PaintCommands;
using Xunit;

namespace InductiveRotation.Tests
{
    public class UndoBufferTests
    {
        private class RecordingCommand : IPaintCommand
        {
            private readonly string name;
            private readonly List<string> log;

            public RecordingCommand(string name, List<string> log)
            {
                this.name = name;
                this.log = log;
            }

            public void Execute()
            {
                this.log.Add("do " + this.name);
            }

            public void Undo()
            {
                this.log.Add("undo " + this.name);
            }
        }

        [Fact]
        public void UndoAndRedoGoInReverseOrderAndANewCommandEmptiesRedo()
        {
            var log = new List<string>();
            var buffer = new UndoBuffer();
            buffer.AddCommand(new RecordingCommand("a", log));
            buffer.AddCommand(new RecordingCommand("b", log));
            buffer.AddCommand(new RecordingCommand("c", log));

            buffer.UndoCommand();
            buffer.UndoCommand();
            buffer.RedoCommand();
            // The log starts with "undo c", so AddCommand does not call Execute. Redo runs the
            // most recently undone command, b, again.
            Assert.Equal(new[] { "undo c", "undo b", "do b" }, log);
            Assert.True(buffer.HasRedoCommands);

            buffer.AddCommand(new RecordingCommand("d", log));
            Assert.False(buffer.HasRedoCommands);
            buffer.UndoCommand();
            buffer.UndoCommand();
            buffer.UndoCommand();
            buffer.UndoCommand();
            // Undo goes d, b, a, and c is gone. The fourth undo on an empty buffer logs nothing
            // and does not throw.
            Assert.Equal(new[] { "undo c", "undo b", "do b", "undo d", "undo b", "undo a" }, log);
            Assert.False(buffer.HasUndoCommands);
        }

        /// <summary>
        /// Clears the buffer that holds it when it is executed, so a redo empties the buffer in the
        /// middle of the operation.
        /// </summary>
        private class ClearingCommand : IPaintCommand
        {
            public UndoBuffer Buffer;

            public void Execute()
            {
                this.Buffer.Clear();
            }

            public void Undo()
            {
            }
        }

        [Fact]
        public void RedoOfACommandThatClearsTheBufferKeepsIt()
        {
            var buffer = new UndoBuffer();
            var duplicate = new ClearingCommand { Buffer = buffer };
            buffer.AddCommand(duplicate);

            buffer.UndoCommand();
            buffer.RedoCommand();
            // Even though Execute cleared everything, the redone command must still be undoable.
            Assert.False(buffer.HasRedoCommands);
            Assert.True(buffer.HasUndoCommands);
        }

        [Fact]
        public void AtMostThirtyCommandsAreKept()
        {
            var log = new List<string>();
            var buffer = new UndoBuffer();
            for (int i = 0; i < 32; i++)
            {
                buffer.AddCommand(new RecordingCommand(i.ToString(), log));
            }
            while (buffer.HasUndoCommands)
            {
                buffer.UndoCommand();
            }
            // There were 32 adds but only 30 undos are logged, so the two oldest commands, 0 and
            // 1, were dropped.
            Assert.Equal(30, log.Count);
            // Undo runs newest first, so "undo 31" is the first entry and "undo 2" is the
            // thirtieth.
            Assert.Equal("undo 2", log[29]);
        }
    }
}
