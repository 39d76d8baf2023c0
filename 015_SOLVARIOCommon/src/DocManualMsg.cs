/*
 * Defines message payloads for whole manuals and for their chapters and articles: creating,
 * removing, opening, renaming, flushing, adding, cloning and moving. Each class derives from
 * Messages.BaseMessage and only stores its constructor arguments, without checks. Manuals and
 * articles are named by file name or path strings, and chapters by Guid.
 */
using System;


using SOLVARIO.Common.Data;

namespace SOLVARIO.Common
{
	/// <summary>
	/// A static container whose nested classes are reached as DocManualMsg.OpenManualMessage and so
	/// on.
	/// </summary>
	public static class DocManualMsg
	{
		#region Manual

			public class ManualCreatedMessage : Messages.BaseMessage
			{
				public ManualCreatedMessage( string fileName )
				{
					FileName = fileName;
				}

				public string FileName { get; protected set; }
			}

			public class ManualRemovedMessage : Messages.BaseMessage
			{
				public ManualRemovedMessage( string fileName )
				{
					FileName = fileName;
				}

				public string FileName { get; protected set; }
			}

			public class ManualChangedMessage : Messages.BaseMessage
			{
				public ManualChangedMessage( string manualFileName )
				{
					ManualFileName = manualFileName;
				}

				public string ManualFileName { get; protected set; }
			}
		#endregion // Manual


		
		/// <summary>
		/// These classes sit outside the Manual region, but regions do not affect the code: all of
		/// them are nested directly in DocManualMsg.
		/// </summary>
		public class OpenManualMessage : Messages.BaseMessage
		{
			public OpenManualMessage( string path )
			{
				Path = path;
			}

			public string Path { get; protected set; }
		}

		public class RenameManualMessage : Messages.BaseMessage
		{
			public RenameManualMessage( string path, string newTitle )
			{
				Path = path;
				NewTitle = newTitle;
			}

			public string Path { get; protected set; }
			public string NewTitle { get; protected set; }
		}

		public class FlushManualMessage : Messages.BaseMessage
		{
			public FlushManualMessage( string path )
			{
				Path = path;
			}

			public string Path { get; protected set; }
		}

		
		public class ArticleMarkDraftMessage : Messages.BaseMessage
		{
			public ArticleMarkDraftMessage( string articlePath, bool isDraft )
			{
				ArticlePath = articlePath;
				IsDraft = isDraft;
			}

			public string ArticlePath { get; protected set; }
			public bool IsDraft { get; protected set; }
		}


		public class AddArticleMessage : Messages.BaseMessage
		{
			public AddArticleMessage( Guid chapterId, string title )
			{
				ChapterId = chapterId;
				Title = title;
			}

			public Guid ChapterId { get; protected set; }
			public string Title { get; protected set; }
		}

		public class ArticleAddedMessage : Messages.BaseMessage
		{
			public ArticleAddedMessage( Guid chapterId, DocumentArticleReference article )
			{
				ChapterId = chapterId;
				Article = article;
			}

			public Guid ChapterId { get; protected set; }
			public DocumentArticleReference Article { get; protected set; }
			/// <summary>
			/// Unlike the constructor-set properties, IsCloned has a public setter and no
			/// constructor argument, so it stays false until some code assigns it after
			/// construction.
			/// </summary>
			public bool IsCloned { get; set; }
		}

		
		public class AddChapterMessage : Messages.BaseMessage
		{
			public AddChapterMessage( int index, string title )
			{
				// The index and title are stored unchecked, so an out-of-range or negative index
				// is not rejected here.
				Index = index;
				Title = title;
			}

			public int Index { get; protected set; }
			public string Title { get; protected set; }
		}

		public class ChapterAddedMessage : Messages.BaseMessage
		{
			public ChapterAddedMessage( DocumentManualChapter chapter )
			{
				Chapter = chapter;
			}

			public DocumentManualChapter Chapter { get; protected set; }
		}


		public class CloneArticleMessage : Messages.BaseMessage
		{
			public CloneArticleMessage( string articlePath )
			{
				ArticlePath = articlePath;
			}

			public string ArticlePath { get; protected set; }
		}


		public class MoveChapterMessage : Messages.BaseMessage
		{
			public MoveChapterMessage( Guid chapterId, int newIndex )
			{
				ChapterId = chapterId;
				NewIndex = newIndex;
			}

			/// <summary>
			/// Uses private set, not protected as in most messages, so even a derived class cannot
			/// reassign these after construction.
			/// </summary>
			public Guid ChapterId { get; private set; }
			public int NewIndex { get; private set; }
		}

		public class ApplyAuthorToArticlesMessage : Messages.BaseMessage
		{
			public ApplyAuthorToArticlesMessage( string authorName )
			{
				AuthorName = authorName;
			}

			public string AuthorName { get; private set; }
		}

	}
}
