/*
 * Builds a lazily loaded tree for a manual. The root wraps the manual, its children are chapters,
 * and each chapter holds article references unless only chapters are wanted. Id gives each node a
 * key for selection paths: the file path for manuals and articles and the chapter id for chapters.
 * LoadChildren on the root opens the manual file, swaps the loading placeholder for chapter nodes
 * and then calls OnChildrenLoaded so a pending selection path can continue downward.
 */
using System;
using System.Threading.Tasks;
using GalaSoft.MvvmLight;
using BelreVia.Metro.Dialogs.GenericBrowseDialogs;
using SOLVARIO.Common.FileSystem;
using SOLVARIO.Common.Data;
using SOLVARIO.UI.Data;

namespace BelreVia.Metro.Dialogs.ManualBrowse
{
    public class ManualTreeItemViewModel : TreeViewItemViewModel
    {
        /// <summary>
        /// Read only when a root manual node loads its chapters; chapter and article nodes keep the
        /// default false.
        /// </summary>
        private readonly bool _onlyWithChapter;

        /// <summary>
        /// Initializes a new instance of the <see cref="ManualTreeItemViewModel"/> class.
        /// </summary>
        public ManualTreeItemViewModel(ManualViewModel content, bool onlyWithChapter = false)
            : base(TreeViewItemType.Container, null, content)
        {
            _onlyWithChapter = onlyWithChapter;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ManualTreeItemViewModel"/> class.
        /// </summary>
        public ManualTreeItemViewModel(ManualTreeItemViewModel parent, ManualChapterViewModel content, TreeViewItemType type = TreeViewItemType.Container)
            : base(type, parent, content)
        {
        }

        public ManualTreeItemViewModel(ManualTreeItemViewModel parent,
            ArticleReferenceViewModel content)
            : base(TreeViewItemType.Leaf, parent, content)
        {
        }

        /// <summary>
        /// Gets the id.
        /// </summary>
        public override object Id
        {
            get
            {
                var content = Content;

                if (content is ManualViewModel)
                    return ((ManualViewModel)content).OriginalFilePath;
                if (content is ManualChapterViewModel)
                    return ((ManualChapterViewModel)content).Id;
                if (content is ArticleReferenceViewModel)
                    return ((ArticleReferenceViewModel)content).OriginalFilePath;
                // Any other content serves as its own id.
                return content;
            }
        }

        /// <summary>
        /// Loads the children.
        /// </summary>
        public override Task LoadChildren(bool force = true)
        {
            try
            {
                var model = Content as ManualViewModel;
                if (model != null)
                {
                    // Removed before the file is opened, so if opening throws, the empty catch
                    // leaves the node without a placeholder and the IsExpanded setter will not
                    // call LoadChildren again.
                    Children.Remove(DummyChild);
                    // If the opened file is not a DocumentManual, this cast throws and the catch
                    // swallows the exception.
                    var doc = (DocumentManual)PdFile.Open(model.OriginalFilePath);
                    foreach (var chapter in doc.Chapters)
                    {
                        var viewModel = chapter.ToViewModel();
                        var treeItem = new ManualTreeItemViewModel(this, viewModel, TreeViewItemType.Container);
                        // The base constructor gave this container a placeholder, and clearing it
                        // marks the chapter as already loaded, so with _onlyWithChapter it stays
                        // empty and is never loaded.
                        treeItem.Children.Clear();
                        if (!_onlyWithChapter)
                        {
                            foreach (var article in chapter.Articles)
                            {
                                treeItem.Children.Add(new ManualTreeItemViewModel(treeItem, article.ToViewModel(viewModel)));
                            }
                        }

                        Children.Add(treeItem);
                    }

                    // Lets a pending selection path step into the chapter nodes that were just
                    // added.
                    OnChildrenLoaded();
                }
            }
            catch (Exception)
            {
            }
            
            // Returns an already completed task, because all of the loading above runs
            // synchronously.
            return base.LoadChildren();
        }
    }
}
