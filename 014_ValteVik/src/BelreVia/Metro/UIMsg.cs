using System;
using System.Linq;
using SOLVARIO.Common.Data;
using static SOLVARIO.Common.Messages;

namespace BelreVia.Metro {
    /// <summary>
    /// UI related messages.
    /// </summary>
    public static class UIMsg {
        /// <summary>
        /// UI message to select a step.
        /// </summary>
        public class SelectStepsMessage : BaseMessage {
            /// <summary>
            /// A null array becomes an empty one, so subscribers never need a null check on Steps.
            /// </summary>
            public SelectStepsMessage(params Guid[] slides) {
                Steps = slides ?? new Guid[0];
                // Scrolling is on by default. Senders that must keep the view still set it to
                // false after construction.
                ScrollIntoView = true;
            }

            /// <summary>
            ///     Gets steps to select.
            /// </summary>
            public Guid[] Steps { get; protected set; }

            public bool ScrollIntoView { get; set; }
        }

        /// <summary>
        /// Signals that workspace has been opened.
        /// </summary>
        public class WorkspaceOpenedMessage : BaseMessage {
            /// <summary>
            /// Carries the opened workspace itself, so receivers don't need to look it up.
            /// </summary>
            public WorkspaceOpenedMessage(DocumentWorkspace workspace) {
                Workspace = workspace;
            }

            public DocumentWorkspace Workspace { get; protected set; }
        }

        /// <summary>
        /// Notifies that a new single has been added to the workspace.
        /// </summary>
        public class OnSingleAddedMessage : BaseMessage {
            public OnSingleAddedMessage(string path) {
                Path = path;
            }

            public string Path { get; protected set; }

            /// <summary>
            /// False by default. Senders set it when the new single should also be opened.
            /// </summary>
            public bool Open { get; set; }
        }

        /// <summary>
        /// Notifies that an existing single was deleted from the workspace.
        /// </summary>
        public class OnSingleDeletedMessage : BaseMessage {
            public OnSingleDeletedMessage(string path) {
                Path = path;
            }

            public string Path { get; protected set; }
        }

        /// <summary>
        /// Notifies that a new account was added to the workspace.
        /// </summary>
        public class OnAccountAddedMessage : BaseMessage {
            public OnAccountAddedMessage(Guid accountId) {
                AccountId = accountId;
            }

            public Guid AccountId { get; protected set; }
        }

        /// <summary>
        /// Notifies that an existing acccount was removed from the workspace.
        /// </summary>
        public class OnAccountRemovedMessage : BaseMessage {
            public OnAccountRemovedMessage(Guid accountId) {
                AccountId = accountId;
            }

            public Guid AccountId { get; protected set; }
        }

        /// <summary>
        /// Notifies that an account has been changed
        /// </summary>
        public class OnAccountChangedMessage : BaseMessage {
            public OnAccountChangedMessage(Guid accountId) {
                AccountId = accountId;
            }

            public Guid AccountId { get; protected set; }
        }

        /// <summary>
        /// UI Message to open a manual fom it's path
        /// </summary>
        public class ManualOpenByPathMessage : BaseMessage {
            /// <summary>
            /// Unlike UserActionMsg.ManualOpenByPathMessage, the value is exposed as FileName. The
            /// two classes are different types, so their subscribers do not overlap.
            /// </summary>
            public ManualOpenByPathMessage(string fileName) {
                FileName = fileName;
            }

            public string FileName { get; protected set; }
        }
    }
}
