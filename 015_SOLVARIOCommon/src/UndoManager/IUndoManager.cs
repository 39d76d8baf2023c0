/*
 * Contract for an undo history fed UndoAction entries through Push and walked by Undo and Redo;
 * CanUndo and CanRedo report whether a step is available, and IsPaused reflects Pause and Resume.
 */
using System;
using SOLVARIO.Core.UndoManager;

namespace SOLVARIO.Common.UndoManager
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

        void StartRecording();

        void StopRecording();
    }
}
