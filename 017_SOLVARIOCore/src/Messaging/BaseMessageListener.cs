/*
 * Base for listeners that handle messenger messages between Start and Stop and record undo and
 * redo steps on an undo manager. Subclasses register their handlers in Subscribe. Stop removes
 * this instance's messenger registrations before calling Unsubscribe. The message-based helper
 * turns a pair of messages into an undo action that publishes them again through the messenger.
 */
using System;

using GalaSoft.MvvmLight.Messaging;

using SOLVARIO.Common;
using static SOLVARIO.Common.Messages;
using SOLVARIO.Common.UndoManager;
using GenericUndoAction = SOLVARIO.Core.UndoManager.GenericUndoAction;

namespace SOLVARIO.Core.Messaging
{
    public abstract class BaseMessageListener : IMessageListener
    {
        protected readonly GalaSoft.MvvmLight.Messaging.IMessenger _messenger;

        protected readonly IUndoManager _undoManager;

        public bool IsStarted
        {
            get;
            protected set;
        }

        protected BaseMessageListener(GalaSoft.MvvmLight.Messaging.IMessenger messenger, IUndoManager undoManager)
        {
            _messenger = messenger;
            _undoManager = undoManager;
        }

        public void Start()
        {
            // IsStarted is set before Subscribe runs, so it already reads true while handlers are
            // being registered.
            IsStarted = true;
            Subscribe();
        }

        protected abstract void Subscribe();

        public void Stop()
        {
            IsStarted = false;
            // Unregistering this recipient removes all of its messenger registrations, so
            // subclasses need not undo each one in Unsubscribe.
            _messenger.Unregister(this);
            Unsubscribe();
        }

        protected abstract void Unsubscribe();

        protected void AddUndoAction<TUndo, TRedo>(string undoActionName, TUndo undoMessage, TRedo redoMessage)
            where TUndo : BaseMessage
            where TRedo : BaseMessage
        {
            // Only the undo message is flagged IsUndo; the redo message is published as given. The
            // lambdas capture both instances, so the same objects are published again on each undo
            // or redo.
            undoMessage.IsUndo = true;
            var undoAction = new GenericUndoAction(
                () => _messenger.PublishInContext(undoMessage),
                () => _messenger.PublishInContext(redoMessage))
                {
                    Name = undoActionName
                };
            _undoManager.Push(undoAction);
        }

        protected void AddUndoAction(string undoActionName, Action undoAction,  Action redoAction)
        {
            var action = new GenericUndoAction(undoAction, redoAction){Name = undoActionName};
            _undoManager.Push(action);
        }
    }
}
