/*
 * Turns user-action messages about manuals into the document messages that ManualMessageListener
 * subscribes to. Flush and clone requests are forwarded with their paths, while rename first asks
 * the user for a new title.
 */
using System;
using GalaSoft.MvvmLight.Messaging;
using SOLVARIO.Common;
using static SOLVARIO.Common.DocManualMsg;
using SOLVARIO.Common.FileSystem;
using SOLVARIO.Common.UndoManager;
using SOLVARIO.Core.Messaging;
using SOLVARIO.Core.UI;
using Se7enRedLines;
using IMessenger = GalaSoft.MvvmLight.Messaging.IMessenger;

namespace BelreVia.Metro
{
	public class ManualUserActionMessageListener : BaseMessageListener
	{
		#region Constructor

		public ManualUserActionMessageListener(IMessenger messenger, IUndoManager undoManager) : base(messenger, undoManager) { }

		#endregion

		#region Public Methods

		protected override void Subscribe()
		{
			_messenger.Subscribe<UserActionMsg.ManualFlushMessage>(this, DoManualFlush);
			_messenger.Subscribe<UserActionMsg.ManualRenameMessage>(this, DoManualRename);
			_messenger.Subscribe<UserActionMsg.ManualCloneArticleMessage>(this, DoCloneArticle);
		}

		protected override void Unsubscribe()
		{
			_messenger.Unregister(this);
		}

		#endregion

		#region Private Methods

		private void DoCloneArticle(UserActionMsg.ManualCloneArticleMessage e)
		{
			_messenger.Publish(new CloneArticleMessage(e.ArticlePath));
		}

		private void DoManualFlush(UserActionMsg.ManualFlushMessage e)
		{
			_messenger.Publish(new FlushManualMessage(e.Path));
		}

		private void DoManualRename(UserActionMsg.ManualRenameMessage e)
		{
			try
			{
				// The current title comes from the open manual when it matches the path, and
				// otherwise from the file's metadata. An empty title ends the action without a
				// dialog.
				var name = string.Empty;
				var manual = CoreGlobal.CurrentManual;
				if(manual != null && manual.OriginalFilePath == e.Path)
				{
					name = manual.Title;
				}
				else
				{
					name = PdFile.GetMetadata(e.Path).Title;
				}
				if(string.IsNullOrEmpty(name))
				{
					return;
				}
				PDMessageBox.Input("Manual rename", "Please input new name for \"{0}\" manual".With(name), name, (s, r) =>
				{
					// OK with blank input returns false and publishes nothing. Any other non-blank
					// OK is trimmed and published as a RenameManualMessage, and a result other
					// than OK returns true.
					if (r == MessageBoxResult.OK)
					{
						if(!string.IsNullOrWhiteSpace(s))
						{
							_messenger.Publish(new RenameManualMessage(e.Path, s.Trim()));
							return true;
						}
						return false;
					}
					return true;
				});
			}
			catch(Exception ex)
			{
				PDLog.Error(ex);
			}
		}

		#endregion
	}
}
