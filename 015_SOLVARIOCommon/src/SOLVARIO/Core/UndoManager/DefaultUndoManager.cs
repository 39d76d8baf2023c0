/*
 * Keeps undo and redo history as two stacks of UndoAction objects. Push adds new actions and
 * clears the redo stack. Undo moves an action to the redo stack, and Redo moves it back. While
 * Undo or Redo runs an action's handler, _isInAction tells Push how to treat any action that
 * handler pushes. Between StartRecording and StopRecording, pushes are gathered into a list that
 * becomes one grouped action. Every stack change raises Changed, but Pause and Resume do not.
 */
using System;
using System.Collections.Generic;

namespace SOLVARIO.Core.UndoManager
{
    public class DefaultUndoManager : IUndoManager, SOLVARIO.Common.UndoManager.IUndoManager
    {
        public enum ActionType
        {
            None,
            Undo,
            Redo
        }

        protected Stack<UndoAction> _undo = new Stack<UndoAction>();
        protected Stack<UndoAction> _redo = new Stack<UndoAction>();

        /// <summary>
        /// Set only while Undo or Redo runs an action's handler, so Push can tell re-pushes from
        /// that handler apart from new actions.
        /// </summary>
        protected ActionType _isInAction;

        public bool CanUndo
        {
            get { return _undo.Count > 0; }
        }

        public bool CanRedo
        {
            get { return _redo.Count > 0; }
        }

        public event EventHandler Changed;

        public bool IsPaused { get; protected set; }

        public void Push(UndoAction action)
        {
            // While recording, pushes go into the group list instead of the stacks and raise no
            // Changed; pushes made during an undo still fall through and are dropped.
            if (_recorded != null && _isInAction != ActionType.Undo) { _recorded.Add(action); return; }
            if (_isInAction == ActionType.Undo)
            {
                // just ignore
            }
            else if (_isInAction == ActionType.Redo)
            {
                // Redo has already pushed the action being redone, so a fresh action from its
                // handler replaces that entry instead of stacking on top of it.
                _undo.Pop();
                _undo.Push(action);
                RaiseChanged();
            }
            else
            {
                _undo.Push(action);
                // A new action invalidates whatever could have been redone.
                _redo.Clear();
                RaiseChanged();
            }
        }

        public void Undo()
        {
            // Pausing blocks only Undo and Redo; Push keeps working.
            if (IsPaused) return;

            if (_undo.Count == 0) return;

            var undoAction = _undo.Pop();
            _isInAction = ActionType.Undo;
            undoAction.Undo();
            _redo.Push(undoAction);
            _isInAction = ActionType.None;
            RaiseChanged();
        }

        public void Redo()
        {
            if (IsPaused) return;

            if (_redo.Count == 0) return;

            var undoAction = _redo.Pop();
            _isInAction = ActionType.Redo;
            // Pushed before the handler runs, so that Push's replace branch pops this same entry.
            _undo.Push(undoAction);
            undoAction.Redo();
            _isInAction = ActionType.None;
            RaiseChanged();
        }

        public void Reset()
        {
            _redo.Clear();
            _undo.Clear();
            RaiseChanged();
        }

        public void Pause()
        {
            if (!IsPaused)
            {
                IsPaused = true;
            }
        }

        /// <summary>
        /// Non-null exactly while recording is active.
        /// </summary>
        private List<UndoAction> _recorded;

        /// <summary>Actions pushed between StartRecording and StopRecording are undone and redone as one.</summary>
        public void StartRecording()
        {
            // Calling again while recording keeps the current list, so groups do not nest.
            if (_recorded == null) _recorded = new List<UndoAction>();
        }

        public void StopRecording()
        {
            var actions = _recorded;
            _recorded = null;
            if (actions == null || actions.Count == 0) return;
            // The group undoes its members in reverse, e.g. A, B, C is undone as C, B, A.
            Push(new GenericUndoAction(
                () => { for (int i = actions.Count - 1; i >= 0; i--) actions[i].Undo(); },
                () =>
                {
                    // The handlers replay and push fresh actions; they replace the group's entries.
                    _recorded = new List<UndoAction>();
                    actions.ForEach(a => a.Redo());
                    var fresh = _recorded;
                    _recorded = null;
                    // The group adopts the fresh actions only when each member pushed exactly one,
                    // so later undos act on the new instances.
                    if (fresh.Count == actions.Count) { actions.Clear(); actions.AddRange(fresh); }
                }) { Name = "recorded" });
        }

        public void Resume()
        {
            if (IsPaused)
            {
                IsPaused = false;
            }
        }

        protected void RaiseChanged()
        {
            if (Changed != null) Changed(this, EventArgs.Empty);
        }
    }
}
