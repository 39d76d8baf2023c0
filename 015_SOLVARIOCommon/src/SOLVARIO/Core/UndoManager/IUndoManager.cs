/*
 * Contract for undo and redo history: push actions, step back and forward, clear, pause, and
 * observe changes through Changed.
 */
using System;

namespace SOLVARIO.Core.UndoManager
{
    public interface IUndoManager
    {
        bool CanUndo { get; }

        bool CanRedo { get; }

        bool IsPaused { get; }

        event EventHandler Changed;

        void Push(UndoAction action);

        void Undo();

        void Redo();

        void Reset();

        void Pause();

        void Resume();
    }
}
