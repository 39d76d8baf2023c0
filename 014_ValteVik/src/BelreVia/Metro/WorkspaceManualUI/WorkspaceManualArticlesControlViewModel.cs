/*
 * Backs a WPF control that shows one manual as chapters holding articles, and turns the control's
 * commands into edits or messenger messages. Initialize resolves the messenger and registers the
 * named commands. Setting Manual rebuilds the chapter and article view-model collections from
 * CoreGlobal.CurrentManual and re-subscribes to flush, manual-change and add messages. Message
 * handlers switch to the UI dispatcher before touching the collections. Renames, opening, cloning,
 * adding and moving chapters are published as messages, while deletions, chapter renames and
 * drag-drop moves change CoreGlobal.CurrentManual directly and write it with PdFile.Flush.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Timers;
using System.Windows.Controls;
using GalaSoft.MvvmLight.Messaging;
using SOLVARIO.Common;
using SOLVARIO.Common.Data;
using static SOLVARIO.Common.DocManualMsg;
using SOLVARIO.Common.FileSystem;
using SOLVARIO.Core.UI;
using SOLVARIO.UI;
using SOLVARIO.UI.Data;
using Se7enRedLines;
using Se7enRedLines.UI.MVVM;
using SelectionChangedEventArgs = System.Windows.Controls.SelectionChangedEventArgs;

namespace BelreVia.Metro.WorkspaceManualUI
{
    /// <summary>
    /// Chapters keeps the chapter order of the current manual, and Articles is one flat list across
    /// all chapters in which each article points back to its chapter view model.
    /// </summary>
    public class WorkspaceManualArticlesControlViewModel : UserControlViewModel
    {
        /// <summary>
        /// Assigning a new manual through the property rebuilds every collection and resets the
        /// message subscriptions.
        /// </summary>
        private ManualViewModel _manual;
        private string _search;
        private ObservableCollection<ManualChapterViewModel> _chapters;
        private ObservableCollection<ArticleReferenceViewModel> _articles;
        private string _selectedArticleId;

        /// <summary>
        /// Resolved in Initialize, so commands and OnManualChanged rely on Initialize having run
        /// first.
        /// </summary>
        private IMessenger _messenger;
        /// <summary>
        /// These keys are both the names registered with AddCommand and the names the control uses
        /// to invoke the handlers.
        /// </summary>
        internal const string CommandManualRename = "manual.rename";
        internal const string CommandArticleAdd = "article.add";
        internal const string CommandArticleDelete = "article.delete";
        internal const string CommandChapterAddTop = "chapter.addtop";
        internal const string CommandChapterAddBottom = "chapter.addbottom";
        internal const string CommandChapterDelete = "chapter.delete";
        internal const string CommandChapterRename = "chapter.rename";
        internal const string CommandChapterMoveUp = "chapter.moveup";
        internal const string CommandChapterMoveDown = "chapter.movedown";
        internal const string CommandChapterCollapseAll = "chapter.collapseall";
        internal const string CommandChapterExpandAll = "chapter.expandall";
        internal const string CommandArticleOpen = "article.open";
        internal const string CommandArticleMarkDraft = "article.markdraft";
        internal const string CommandArticleClone = "article.clone";
        internal const string CommandArticleRename = "article.rename";

        public ManualViewModel Manual
        {
            get { return _manual; }
            set
            {
                // Nothing is rebuilt when Set returns false or in the designer, so
                // InitializeDesignTime's sample data is not replaced by the live manual.
                if (Set(ref _manual, value) && !IsInDesignMode)
                {
                    OnManualChanged();
                }
            }
        }

        public string Search
        {
            get { return _search; }
            set
            {
                // Refreshing the list box collection view makes it evaluate its items again
                // against the new search text.
                if (Set(ref _search, value)) OnFilterChanged();
            }
        }

        public ObservableCollection<ManualChapterViewModel> Chapters
        {
            get { return _chapters; }
            set { Set(ref _chapters, value); }
        }

        public ObservableCollection<ArticleReferenceViewModel> Articles
        {
            get { return _articles; }
            set { Set(ref _articles, value); }
        }

        public string SelectedArticleId
        {
            get { return _selectedArticleId; }
            set { Set(ref _selectedArticleId, value); }
        }

        protected WorkspaceManualArticlesControl Control
        {
            // The cast throws if the base control is any type other than
            // WorkspaceManualArticlesControl.
            get { return (WorkspaceManualArticlesControl) base.Control; }
        }

        protected override void Initialize()
        {
            base.Initialize();
            _messenger = PDRuntimeContext.Current.IoC.Resolve<IMessenger>();
            // Chapters starts empty so bindings have a collection, while Articles stays null until
            // the first RefreshManualStructure.
            Chapters = new ObservableCollection<ManualChapterViewModel>();

            AddCommand<Guid>(CommandArticleAdd, DoAddArticle);
            AddCommand<ArticleReferenceViewModel>(CommandArticleDelete, DoDeleteArticle);
            // The add-chapter commands take a nullable id, and null means no reference chapter, so
            // the new chapter goes at the very start or end.
            AddCommand<Guid?>(CommandChapterAddTop, DoAddChapterAtTop);
            AddCommand<Guid?>(CommandChapterAddBottom, DoAddChapterAtBottom);
            AddCommand<Guid>(CommandChapterDelete, DoDeleteChapter);
            AddCommand<Guid>(CommandChapterMoveUp, DoChapterMoveUp);
            AddCommand<Guid>(CommandChapterMoveDown, DoChapterMoveDown);
            AddCommand<Guid>(CommandChapterCollapseAll, DoChapterCollapseAll);
            AddCommand<Guid>(CommandChapterExpandAll, DoChapterExpandAll);
            AddCommand(CommandManualRename, DoRenameManual);
            AddCommand<ManualChapterViewModel>(CommandChapterRename, DoRenameChapter);

            AddCommand<ArticleReferenceViewModel>(CommandArticleOpen, DoOpenArticle);
            AddCommand<ArticleReferenceViewModel>(CommandArticleMarkDraft, DoMarkDraft);
            AddCommand<ArticleReferenceViewModel>(CommandArticleClone, DoCloneArticle);
            AddCommand<ArticleReferenceViewModel>(CommandArticleRename, DoRenameArticle);
        }

        private void DoRenameArticle(ArticleReferenceViewModel article)
        {
            _messenger.Publish(new UserActionMsg.RenameArticleMessage(article.OriginalFilePath));
        }

        private void DoCloneArticle(ArticleReferenceViewModel article)
        {
            _messenger.Publish(new UserActionMsg.ManualCloneArticleMessage(article.OriginalFilePath));
        }

        /// <summary>
        /// The insert position is the chapter's index in the model array, so the view keeps the
        /// model's order, and a chapter already shown is not inserted twice.
        /// </summary>
        private void OnChapterAdded(ChapterAddedMessage e)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                var mdChapterIndex = Array.IndexOf(CoreGlobal.CurrentManual.Chapters, e.Chapter);

                var chapterVM = e.Chapter.ToViewModel();
                if (Chapters.Any(c => c.Id == e.Chapter.Id)) return;
                Chapters.Insert(mdChapterIndex, chapterVM);
            }));
        }

        /// <summary>
        /// The target chapter view model must already exist, because First throws otherwise.
        /// </summary>
        private void OnArticleAdded(ArticleAddedMessage e)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                var chapterVM = Chapters.First(c => c.Id == e.ChapterId);
                var article = e.Article;
                ArticleReferenceViewModel articleVM = article.ToViewModel(chapterVM);
                OnArticleCreated(articleVM);
                // A newly created article is opened at once and a cloned one is not; BeginInvoke
                // queues the open behind the current dispatcher work, so the list update finishes
                // first.
                if (!e.IsCloned)
                {
                    Dispatcher.BeginInvoke(new Action(() => { _messenger.Publish(new UserActionMsg.ArticleOpenByPathMessage(article.Path)); }));
                }
            }));
        }

        private void OnFilterChanged()
        {
            Control.listbox.GetCollectionView().Refresh();
        }

        /// <summary>
        /// Copies the saved title and modification time onto the matching list entry, then writes
        /// the whole manual again from the current view models.
        /// </summary>
        private void OnArticleFlushed(UserActionMsg.OnArticleFlushedMessage e)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                var articleVM = Articles.FirstOrDefault(a => a.OriginalFilePath == e.Article.OriginalFilePath);
                if (articleVM != null)
                {
                    articleVM.Title = e.Article.Title;
                    articleVM.ModifiedAt = e.Article.Metadata.ModifiedAt;
                }

                FlushManual();
            }));
        }

        /// <summary>
        /// Unregistering first keeps a repeated Manual assignment from adding a second copy of each
        /// handler.
        /// </summary>
        protected internal void OnManualChanged()
        {
            _messenger.Unregister(this);

            var manualDoc = CoreGlobal.CurrentManual;
            // The structure is rebuilt before subscribing, so handlers never run against the
            // previous manual's collections.
            RefreshManualStructure(manualDoc);

            _messenger.Subscribe<UserActionMsg.OnArticleFlushedMessage>(this, OnArticleFlushed);
            _messenger.Subscribe<ManualChangedMessage>(this, OnManualChanged);
            _messenger.Subscribe<ArticleAddedMessage>(this, OnArticleAdded);
            _messenger.Subscribe<ChapterAddedMessage>(this, OnChapterAdded);
        }

        /// <summary>
        /// Builds chapters and their articles in model order, giving each article a reference to
        /// its own chapter view model.
        /// </summary>
        private void RefreshManualStructure(SOLVARIO.Common.Data.DocumentManual manualDoc)
        {
            var chapterVMs = new List<ManualChapterViewModel>();
            var articleVMs = new List<ArticleReferenceViewModel>();
            foreach (var chapter in manualDoc.Chapters)
            {
                var chapterVM = chapter.ToViewModel();
                articleVMs.AddRange(chapter.Articles.Select(article => article.ToViewModel(chapterVM)));
                chapterVMs.Add(chapterVM);
            }

            // The old Articles collection is emptied before it is replaced, so anything still
            // bound to the old instance also sees no items.
            if (Articles != null)
            {
                Articles.Clear();
            }

            Chapters = new ObservableCollection<ManualChapterViewModel>(chapterVMs);
            Articles = new ObservableCollection<ArticleReferenceViewModel>(articleVMs);
        }

        /// <summary>
        /// ManualChangedMessage is broadcast for any manual, so messages for another file path are
        /// ignored.
        /// </summary>
        private void OnManualChanged(ManualChangedMessage e)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                if (Manual == null || Manual.OriginalFilePath != e.ManualFileName)
                    return; //it's message for the not current manual. skip it;

                // The title comes from the workspace's manual list, and First throws if that list
                // has no entry for the path.
                var manual = CoreGlobal.Workspace.Manuals.First(m => m.Path == e.ManualFileName);
                Manual.Title = manual.Title;

                // The structure is rebuilt only when the globally loaded manual is this one, so a
                // manual that is shown but not loaded keeps its lists.
                if (CoreGlobal.CurrentManual != null && CoreGlobal.CurrentManual.OriginalFilePath == Manual.OriginalFilePath)
                {
                    RefreshManualStructure(CoreGlobal.CurrentManual);
                }
            }));
        }

        //command handlers

        private void DoAddArticle(Guid chapterId)
        {
            var chapter = CoreGlobal.CurrentManual.Chapters.First(c => c.Id == chapterId);
            // The default name holds the day, short month and short time, for example "New Guide
            // (5 Mar at 14:30)" in a culture that uses 24-hour time.
            string defaultName = string.Format("New Guide ({0:d MMM} at {0:t})", DateTime.Now);
            // Only OK with non-blank text publishes the request, using the trimmed name; OK with
            // blank text returns false, and every other result returns true.
            PDMessageBox.Input("New Guide", "Please enter a guide name:", defaultName, (s, result) =>
            {
                if (result == MessageBoxResult.OK)
                {
                    if (!string.IsNullOrWhiteSpace(s))
                    {
                        _messenger.Publish(new AddArticleMessage(chapter.Id, s.Trim()));
                        return true;
                    }
                    return false;
                }
                return true;
            });
        }

        /// <summary>
        /// Articles are matched by file path, so a second add message for the same file leaves the
        /// list unchanged.
        /// </summary>
        private void OnArticleCreated(ArticleReferenceViewModel article)
        {
            if (Articles.Any(a => a.OriginalFilePath == article.OriginalFilePath))
                return;

            Articles.Add(article);
        }

        private void DoDeleteArticle(ArticleReferenceViewModel articleVM)
        {
            // An article that is open in an editor cannot be deleted, and the user gets an error
            // message instead.
            if (WorkspaceMessageListener.IsArticleOpened(articleVM.OriginalFilePath))
            {
                PDMessageBox.Error("ValteVik", "Cannot delete opened article.");
                return;
            }

            PDMessageBox.Ask("ValteVik", "Do you want to remove this article?", result =>
            {
                if (result == MessageBoxResult.Yes)
                {
                    // The manual is saved without the article before its file is deleted, so the
                    // saved manual never lists a file that has already been removed.
                    var chapter = CoreGlobal.CurrentManual.Chapters.First(c => c.Id == articleVM.Chapter.Id);
                    var article = chapter.Articles.First(a => a.Path == articleVM.OriginalFilePath);
                    // Except returns distinct elements, so any duplicate entries still in the
                    // chapter are also merged into one here.
                    chapter.Articles = chapter.Articles.Except(new[] { article }).ToArray();
                    PdFile.Flush(CoreGlobal.CurrentManual);
                    PdFile.Delete(article.Path);

                    Articles.Remove(articleVM);
                    // Publishing the change reaches this view model's own OnManualChanged handler,
                    // which rebuilds the structure for the current manual.
                    _messenger.Publish(new ManualChangedMessage(Manual.OriginalFilePath));
                }
            });
        }

        private void DoAddChapterAtTop(Guid? relativeChapterId)
        {
            var relativeChapter = relativeChapterId != null ? CoreGlobal.CurrentManual.Chapters.First(c => c.Id == relativeChapterId) : null;
            // The index is the reference chapter's own position, for example 1 for B in [A, B, C],
            // and 0 when no chapter is given.
            var relativeIndex = relativeChapter != null ? Array.IndexOf(CoreGlobal.CurrentManual.Chapters, relativeChapter) : 0;

            PDMessageBox.Input("New Chapter", "Please enter chapter name:", "New Chapter", (s, result) =>
            {
                if (result == MessageBoxResult.OK)
                {
                    if (!string.IsNullOrWhiteSpace(s))
                    {
                        _messenger.Publish(new AddChapterMessage(relativeIndex, s.Trim()));
                        return true;
                    }

                    return false;
                }
                return true;
            });
        }


        private void DoAddChapterAtBottom(Guid? relativeChapterId)
        {
            var relativeChapter = relativeChapterId != null ? CoreGlobal.CurrentManual.Chapters.First(c => c.Id == relativeChapterId) : null;
            // The index is the slot after the reference chapter, so C in [A, B, C] gives 3;
            // without a reference it is the chapter count, which is also 3.
            var relativeIndex = relativeChapter != null ? Array.IndexOf(CoreGlobal.CurrentManual.Chapters, relativeChapter) + 1 : CoreGlobal.CurrentManual.Chapters.Length;

            PDMessageBox.Input("New Chapter", "Please enter chapter name:", "New Chapter", (s, result) =>
            {
                if (result == MessageBoxResult.OK)
                {
                    if (!string.IsNullOrWhiteSpace(s))
                    {
                        _messenger.Publish(new AddChapterMessage(relativeIndex, s.Trim()));
                        return true;
                    }

                    return false;
                }
                return true;
            });
        }

        /// <summary>
        /// The new index comes from the view's order, and the move itself is left to whatever
        /// handles MoveChapterMessage.
        /// </summary>
        private void DoChapterMoveDown(Guid chapterId)
        {
            var chapterVM = Chapters.First(c => c.Id == chapterId);
            var currentIndex = Chapters.IndexOf(chapterVM);

            // Moving the last chapter down does nothing and publishes no message.
            if (currentIndex == Chapters.Count - 1) return; //chapter already at the end of chapters list.
            var newIndex = currentIndex + 1;

            _messenger.Publish(new MoveChapterMessage(chapterId, newIndex));
        }

        private void DoChapterMoveUp(Guid chapterId)
        {
            var chapterVM = Chapters.First(c => c.Id == chapterId);
            var currentIndex = Chapters.IndexOf(chapterVM);

            // Moving the first chapter up does nothing and publishes no message.
            if (currentIndex == 0) return; //chapter already at the beginning of chapters list.
            var newIndex = currentIndex - 1;

            _messenger.Publish(new MoveChapterMessage(chapterId, newIndex));
        }

        private void DoDeleteChapter(Guid chapterId)
        {
            var manual = CoreGlobal.CurrentManual;
            var chapterVM = Chapters.First(c => c.Id == chapterId);
            var chapter = manual.Chapters.First(c => c.Id == chapterId);

            // The whole chapter is refused if any one of its articles is open in an editor.
            if (chapter.Articles.Any(article => WorkspaceMessageListener.IsArticleOpened(article.Path)))
            {
                PDMessageBox.Error("ValteVik", "Cannot delete chapter. Close all opened articles from this chapter.");
                return;
            }

            PDMessageBox.Ask("Chapter remove", "Do you  want to delete chapter?", result =>
            {
                if (result == MessageBoxResult.Yes)
                {
                    // The manual is removed and saved first, then each article file is deleted on
                    // its own; a failed delete is only logged, so the remaining files are still
                    // tried.
                    manual.Chapters = manual.Chapters.Except(new[] { chapter }).ToArray();
                    PdFile.Flush(manual);
                    foreach (var article in chapter.Articles)
                    {
                        try
                        {
                            File.Delete(article.Path);
                        }
                        catch (Exception ex)
                        {
                            PDLog.Warn(ex);
                        }
                    }
                    // Articles are matched to the chapter by view-model reference, which
                    // RefreshManualStructure and OnArticleAdded both set.
                    Articles.RemoveAll(a => a.Chapter == chapterVM);
                    Chapters.Remove(chapterVM);
                    _messenger.Publish(new ManualChangedMessage(Manual.OriginalFilePath));
                }
            });
        }

        /// <summary>
        /// The chapter id is ignored, and every chapter is expanded; any exception is logged rather
        /// than raised to the command.
        /// </summary>
        private void DoChapterExpandAll(Guid chapterId)
        {
            try
            {
                Chapters.ForEach(c =>
                                {
                                    c.IsExpanded = true;
                                });
            }
            catch (Exception ex)
            {
                PDLog.Warn(ex);
            }
        }

        /// <summary>
        /// Like expand all, this ignores the id and collapses every chapter, logging any exception.
        /// </summary>
        private void DoChapterCollapseAll(Guid chapterId)
        {
            try
            {
                Chapters.ForEach(c =>
                                {
                                    c.IsExpanded = false;
                                });
            }
            catch (Exception ex)
            {
                PDLog.Warn(ex);
            }
        }

        private void DoRenameManual()
        {
            _messenger.Publish(new UserActionMsg.ManualRenameMessage(Manual.OriginalFilePath));
        }

        /// <summary>
        /// The new title is stored exactly as typed, without the trimming used when adding, and it
        /// goes into the model and is saved before the view model shows it.
        /// </summary>
        private void DoRenameChapter(ManualChapterViewModel model)
        {
            var manual = CoreGlobal.CurrentManual;
            PDMessageBox.Input("Chapter rename", "Please input new name for \"{0}\" chapter".With(model.Title), model.Title, (s, result) =>
            {
                if (result == MessageBoxResult.OK)
                {
                    if (!string.IsNullOrWhiteSpace(s))
                    {
                        var chapter = manual.Chapters.First(c => c.Id.Equals(model.Id));
                        chapter.Title = s;
                        PdFile.Flush(manual);
                        model.Title = s;
                        return true;
                    }

                    return false;
                }
                return true;
            });
        }

        private void DoOpenArticle(ArticleReferenceViewModel article)
        {
            _messenger.Publish(new UserActionMsg.ArticleOpenByPathMessage(article.OriginalFilePath));
        }

        private void DoMarkDraft(ArticleReferenceViewModel article)
        {
            // The flag is toggled from the view model's current state, and the local value changes
            // right after publishing, without waiting for a reply.
            bool draft = !article.IsDraft;
            _messenger.Publish(new ArticleMarkDraftMessage(article.OriginalFilePath, draft));
            article.IsDraft = draft;
        }

        internal void DoMoveSteps(ArticleReferenceViewModel[] stepsToMove, int stepIndex, int sectionIndex)
        {
            // sectionIndex is -1 when the drop lands on an empty list, so there is no target
            // chapter.
            var targetChapterVM = sectionIndex != -1 ? Chapters[sectionIndex] : null; //sectionIndex == -1 if it was dropped to the empty list
            // The move is worked out against the current collections and then applied to them;
            // afterwards the new order is saved through FlushManual.
            var moveContext = DataDragDropHelper.GetDragDropMoveContext(Chapters, Articles, stepsToMove, targetChapterVM, stepIndex);
            DataDragDropHelper.ApplyDragDropMoveContext(moveContext, false, Chapters, Articles);
            FlushManual();
        }

        private void FlushManual()
        {
            // The global manual is replaced by one built from Manual plus the current view-model
            // order, so whatever order the view holds becomes the saved order; Manual must not be
            // null here.
            CoreGlobal.CurrentManual = Manual.ToModel(Chapters.ToArray(), Articles.ToArray());
            PdFile.Flush(CoreGlobal.CurrentManual);
        }

        #region Design Time Initialization

        protected override void InitializeDesignTime()
        {
            // The setter is bypassed on purpose, so design mode never runs OnManualChanged or
            // touches the messenger.
            _manual = new ManualViewModel("Lorem ipsum dolor sit amet, consectetur adipiscing elit. Praesent placerat luctus interdum. Sed lacinia blandit neque. Sed convallis nullam.", "Default Description", "Anonimous", DateTime.Now, string.Empty);
            var chapter1 = new ManualChapterViewModel(Guid.NewGuid(), "Lorem ipsum dolor sit amet, consectetur adipiscing elit. Praesent placerat luctus interdum. Sed lacinia blandit neque. Sed convallis nullam.");
            var chapter2 = new ManualChapterViewModel(Guid.NewGuid(), "Chapter 2");
            var chapter3 = new ManualChapterViewModel(Guid.NewGuid(), "Chapter 3");
            Articles = new ObservableCollection<ArticleReferenceViewModel>
            {
                new ArticleReferenceViewModel("Lorem ipsum dolor sit amet, consectetur adipiscing elit. Praesent placerat luctus interdum. Sed lacinia blandit neque. Sed convallis nullam.", chapter1, DateTime.Now, false),
                new ArticleReferenceViewModel("Guide 2", chapter1, DateTime.Now, true),
                new ArticleReferenceViewModel("Guide 3", chapter3, DateTime.Now, false),
            };

            // Chapter 2 has no articles and starts collapsed, so the designer also shows an empty
            // collapsed chapter.
            chapter2.IsExpanded = false;

            Chapters = new ObservableCollection<ManualChapterViewModel>(new[]
            {
                chapter1, chapter2, chapter3
            });

            // The first sample article starts selected, so the designer shows the selected style.
            SelectedArticleId = Articles[0].Id;
        }

        #endregion
    }
}
