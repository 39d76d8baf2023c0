/*
 * Handles manual-editing messages from the messenger, and each handler works on the manual in
 * CoreGlobal.CurrentManual. A handler edits chapters, articles, titles or authors in memory and
 * then writes the manual with PdFile.Flush. Most handlers then publish ManualChangedMessage, and
 * several first update the manual's entry in the workspace. Subscribe registers all eight
 * handlers, and Unsubscribe removes them together by unregistering this listener. Cloning copies
 * the article file on a background task and changes the manual in a continuation on the
 * synchronization context that was current at the call.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Messaging;
using SOLVARIO.Common;
using SOLVARIO.Common.Data;
using static SOLVARIO.Common.DocManualMsg;
using SOLVARIO.Common.FileSystem;
using SOLVARIO.Common.UndoManager;
using SOLVARIO.Core.Messaging;
using SOLVARIO.Core.UI;
using Se7enRedLines;
using IMessenger = GalaSoft.MvvmLight.Messaging.IMessenger;

namespace BelreVia.Metro
{
	public class ManualMessageListener : BaseMessageListener
	{
		#region Constructor

		public ManualMessageListener(IMessenger messenger, IUndoManager undoManager) : base(messenger, undoManager) {}

		#endregion

		#region Public Methods

		protected override void Subscribe()
		{
			_messenger.Subscribe<RenameManualMessage>(this, DoRenameManual);
			_messenger.Subscribe<FlushManualMessage>(this, DoFlushManual);
			_messenger.Subscribe<ArticleMarkDraftMessage>(this, DoArticleMarkDraft);
			_messenger.Subscribe<AddArticleMessage>(this, DoAddArticle);
			_messenger.Subscribe<AddChapterMessage>(this, DoAddChapter);
			_messenger.Subscribe<CloneArticleMessage>(this, DoCloneArticle);
			_messenger.Subscribe<MoveChapterMessage>(this, DoMoveChapter);
			_messenger.Subscribe<ApplyAuthorToArticlesMessage>(this, DoApplyAuthorToArticles);
		}

		protected override void Unsubscribe()
		{
			_messenger.Unregister(this);
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Writes the author name into every article file of the current manual and then saves the
		/// manual so its references keep the new modification times. If WorkspaceMessageListener
		/// reports the manual in use, it shows a warning and returns before touching any file.
		/// </summary>
		private void DoApplyAuthorToArticles(ApplyAuthorToArticlesMessage e)
		{
			var manual = CoreGlobal.CurrentManual;
			if(WorkspaceMessageListener.IsManualInUse(manual.OriginalFilePath))
			{
				PDMessageBox.Warning("ValteVik", "Close all manual articles to be able to apply author name.");
				return;
			}
			bool success = true;
			// A chapter whose Articles is null counts as empty. A failure on one article is logged
			// and the loop goes on, so later articles are still updated; success only records that
			// at least one article failed.
			foreach(var article in manual.Chapters.SelectMany(chapter => chapter.Articles ?? new DocumentArticleReference[0]))
			{
				try
				{
					var doc = PdFile.Open<DocumentArticle>(article.Path);
					doc.Author.Name = e.AuthorName;
					PdFile.Flush(doc);
					// Copies the file's new modification time into the manual's reference, which
					// the flush below saves.
					article.ModifiedAt = doc.Metadata.ModifiedAt;
				}
				catch(Exception ex)
				{
					PDLog.Error(ex);
					success = false;
				}
			}
			// The manual is flushed even when some articles failed, so the references that were
			// updated keep their times. A failed flush is only logged and does not change the
			// message shown.
			try
			{
				PdFile.Flush(manual);
			}
			catch(Exception ex)
			{
				PDLog.Error(ex);
			}
			if(!success)
			{
				PDMessageBox.Warning("ValteVik", "Author name hasn't been applied to all articles. Please try again.");
			}
			else
			{
				PDMessageBox.Info("ValteVik", "Author name has been applied to all articles.");
			}
			_messenger.Publish(new ManualChangedMessage(manual.OriginalFilePath));
		}

		private void DoMoveChapter(MoveChapterMessage e)
		{
			var manual = CoreGlobal.CurrentManual;
			var chapter = manual.Chapters.FirstOrDefault(c => c.Id == e.ChapterId);
			if(chapter == null)
			{
				return;
			}
			int prevIndex = Array.IndexOf(manual.Chapters, chapter);
			int newIndex = e.NewIndex;
			// NewIndex may equal Length, which moves the chapter to the end. An unknown id, a
			// negative or larger index, or the same position returns without saving.
			if(newIndex < 0 || newIndex > manual.Chapters.Length || newIndex == prevIndex)
			{
				return;
			}
			var lst = new System.Collections.Generic.List<DocumentManualChapter>(manual.Chapters);
			lst.Remove(chapter);
			// After the removal the list is one shorter. A forward move is inserted at the new
			// index, clamped to Count. For example, with A B C D, moving B from 1 to 2 gives A C B
			// D, and moving it to 4 clamps to 3 and puts it last.
			if(newIndex < prevIndex)
			{
				lst.Insert(newIndex, chapter);
			}
			else
			{
				lst.Insert(Math.Min(newIndex, lst.Count), chapter);
			}
			manual.Chapters = lst.ToArray();
			PdFile.Flush(manual);
			_messenger.Publish(new ManualChangedMessage(manual.OriginalFilePath));
		}

		private void DoCloneArticle(CloneArticleMessage e)
		{
			DocumentManualChapter chapter;
			var manual = CoreGlobal.CurrentManual;
			var article = GetArticleFromCurrentManual(e.ArticlePath, out chapter);
			// The chapter and the manual are captured before the task starts. A new GUID file name
			// keeps the source extension and goes in the manual's root directory, and " Copy" is
			// appended to the title.
			Task.Factory.StartNew(() =>
			{
				var doc = PdFile.Open<DocumentArticle>(article.Path);
				doc.Title += " Copy";
				string path = System.IO.Path.ChangeExtension(Guid.NewGuid().ToString(), System.IO.Path.GetExtension(article.Path));
				path = System.IO.Path.Combine(manual.RootDir, path);
				return PdFile.Save(path, doc);
			}).ContinueWith(t =>
			{
				// If the save on the background task failed, reading Result throws here, so the
				// manual is not changed.
				var metadata = t.Result;
				// The copy's reference is appended at the end of the source article's chapter.
				chapter.Articles = chapter.Articles.Concat(new[]
				{
					new DocumentArticleReference(metadata.Title, metadata.Path, metadata.ModifiedAt, true)
				}).ToArray();
				PdFile.Flush(manual);
				RefreshManualWorkspaceRef(manual);
				_messenger.Publish(new ManualChangedMessage(manual.OriginalFilePath));
				_messenger.Publish(new ArticleAddedMessage(chapter.Id, chapter.Articles.Last()) {IsCloned = true});
			}, TaskScheduler.FromCurrentSynchronizationContext());
		}

		private void DoAddChapter(AddChapterMessage e)
		{
			var manual = CoreGlobal.CurrentManual;
			var chapter = PdFile.CreateChapter(e.Title);
			var lst = new System.Collections.Generic.List<DocumentManualChapter>(manual.Chapters);
			// List.Insert throws for an index below zero or above the chapter count, before
			// anything is saved.
			lst.Insert(e.Index, chapter);
			manual.Chapters = lst.ToArray();
			PdFile.Flush(manual);
			RefreshManualWorkspaceRef(manual);
			_messenger.Publish(new ManualChangedMessage(manual.OriginalFilePath));
			_messenger.Publish(new ChapterAddedMessage(chapter));
		}

		private void DoAddArticle(AddArticleMessage e)
		{
			var manual = CoreGlobal.CurrentManual;
			// First throws if no chapter has this id. The new article file is created in the
			// manual's root directory before the reference is added.
			var chapter = manual.Chapters.First(c => c.Id == e.ChapterId);
			var article = PdFile.CreateArticle(manual.RootDir, e.Title);
			// A null Articles array starts as an empty list, and the new reference goes last.
			var lst = new System.Collections.Generic.List<DocumentArticleReference>(chapter.Articles ?? new DocumentArticleReference[0])
			{
				new DocumentArticleReference(article.Title, article.Path, article.ModifiedAt, false)
			};
			chapter.Articles = lst.ToArray();
			PdFile.Flush(manual);
			RefreshManualWorkspaceRef(manual);
			_messenger.Publish(new ManualChangedMessage(manual.OriginalFilePath));
			_messenger.Publish(new ArticleAddedMessage(chapter.Id, chapter.Articles.Last()));
		}

		/// <summary>
		/// Sets the draft flag on the reference with a matching path, and an unknown path does
		/// nothing. This handler publishes no ManualChangedMessage.
		/// </summary>
		private void DoArticleMarkDraft(ArticleMarkDraftMessage e)
		{
			var manual = CoreGlobal.CurrentManual;
			var article = GetArticleFromCurrentManual(e.ArticlePath);
			if(article != null)
			{
				article.IsDraft = e.IsDraft;
				PdFile.Flush(manual);
				RefreshManualWorkspaceRef(manual);
			}
		}

		private void DoFlushManual(FlushManualMessage e)
		{
			var manual = CoreGlobal.CurrentManual;
			// Only a flush request for the file of the current manual is acted on.
			if(manual.OriginalFilePath != e.Path)
			{
				return;
			}
			PdFile.Flush(manual);
			_messenger.Publish(new UserActionMsg.OnManualFlushedMessage(manual));
		}

		private void DoRenameManual(RenameManualMessage e)
		{
			var manual = CoreGlobal.CurrentManual;
			try
			{
				// When no manual is current, or another one is, the named manual is opened from
				// disk and renamed there. Any error is logged, and then nothing is published.
				if(manual == null || manual.OriginalFilePath != e.Path)
				{
					manual = PdFile.Open<DocumentManual>(e.Path);
				}
				manual.Title = e.NewTitle;
				PdFile.Flush(manual);
				RefreshManualWorkspaceRef(manual);
				_messenger.Publish(new ManualChangedMessage(manual.OriginalFilePath));
			}
			catch(Exception ex)
			{
				PDLog.Error(ex);
			}
		}

		private DocumentArticleReference GetArticleFromCurrentManual(string articlePath)
		{
			DocumentManualChapter chapter;
			return GetArticleFromCurrentManual(articlePath, out chapter);
		}

		/// <summary>
		/// Searches chapters in order and returns the first reference whose path matches exactly,
		/// along with its chapter. Both results are null when none matches.
		/// </summary>
		private DocumentArticleReference GetArticleFromCurrentManual(string articlePath, out DocumentManualChapter mChapter)
		{
			var manual = CoreGlobal.CurrentManual;
			foreach (var chapter in manual.Chapters)
			{
				foreach(var article in chapter.Articles ?? new DocumentArticleReference[0])
				{
					if(article.Path == articlePath)
					{
						mChapter = chapter;
						return article;
					}
				}
			}
			mChapter = null;
			return null;
		}

		/// <summary>
		/// Copies the title and the modification time into the workspace's entry for this manual
		/// and saves the workspace. A manual without an entry leaves the workspace untouched.
		/// </summary>
		private static void RefreshManualWorkspaceRef(DocumentManual manual)
		{
			var ws = CoreGlobal.Workspace;
			var man = ws.Manuals.FirstOrDefault(m => m.Path == manual.OriginalFilePath);
			if(man != null)
			{
				man.Title = manual.Title;
				man.ModifiedAt = manual.Metadata.ModifiedAt;
				PdFile.Flush(ws);
			}
		}

		#endregion
	}
}
