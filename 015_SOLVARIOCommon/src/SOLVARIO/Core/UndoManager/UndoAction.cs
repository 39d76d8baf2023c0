/*
 * Base type for reversible steps kept by an undo manager, plus a delegate-backed implementation.
 * That implementation forwards Undo and Redo to the two actions given to its constructor and
 * reports its Name in ToString.
 */
using System;

namespace SOLVARIO.Core.UndoManager
{
    public abstract class UndoAction
    {
        public abstract void Undo();

        public abstract void Redo();
    }

    public class GenericUndoAction : UndoAction
    {
        public string Name { get; set; }

        private readonly Action _undo;

        private readonly Action _redo;

        public GenericUndoAction(Action undo, Action redo)
        {
            _undo = undo;
            _redo = redo;
        }

        public override void Undo()
        {
            _undo();
        }

        public override void Redo()
        {
            _redo();
        }

        public override string ToString()
        {
            return string.Format("UndoAction: {0}", Name);
        }
    }
}
