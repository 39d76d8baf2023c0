/*
 * Message types for moving the UI to an article, a manual or a workspace. Each derives from
 * BaseMessage and carries the destination target given to its constructor. Target has a protected
 * setter, so after construction only the message itself or a subclass can replace it.
 */
using System.Windows;
using static SOLVARIO.Common.Messages;

namespace BelreVia.Metro
{
    public static class UINavigationMsg
    {
        public class GoToArticleMessage : BaseMessage
        {
            #region Public Constructors

            public GoToArticleMessage(UINavArticleTarget target)
            {
                Target = target;
            }

            #endregion Public Constructors

            #region Public Properties

            /// <summary>
            /// The destination passed to the constructor, which does not check it for null.
            /// </summary>
            public UINavArticleTarget Target { get; protected set; }

            /// <summary>
            /// Optional untyped payload, set after construction and null unless a sender fills it.
            /// </summary>
            public object ExtraData { get; set; }

            #endregion Public Properties
        }

        public class GoToManualMessage : BaseMessage
        {
            #region Public Constructors

            public GoToManualMessage(UINavManualTarget target)
            {
                Target = target;
            }

            #endregion Public Constructors

            #region Public Properties

            public UINavManualTarget Target { get; protected set; }

            #endregion Public Properties
        }
        
        public class GoToWorkspaceMessage : BaseMessage
        {           
            #region Public Constructors

            public GoToWorkspaceMessage(UINavWorkspaceTarget target)
            {
                Target = target;
                // Defaults to true. A sender can set it to false after construction.
                ActivateWorkspace = true;
            }

            #endregion Public Constructors

            #region Public Properties

            public UINavWorkspaceTarget Target { get; protected set; }

            public bool ActivateWorkspace { get; set; }

            #endregion Public Properties
        }
    }
}
