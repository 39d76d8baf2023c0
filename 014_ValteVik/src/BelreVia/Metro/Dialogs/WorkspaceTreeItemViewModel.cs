/*
 * Tree node for the workspace browser whose Content is a label string, a manual, a chapter or an
 * article reference. Id gives a key per content type: the file path for manuals and articles, the
 * chapter Id for chapters, and the content itself otherwise. LoadChildren fills a manual node on
 * demand by opening its file and adding one node per chapter.
 */
using System;
using System.Threading.Tasks;
using SOLVARIO.Common.FileSystem;
using SOLVARIO.Common.Data;
using SOLVARIO.UI.Data;
using BelreVia.Metro.Dialogs.GenericBrowseDialogs;

namespace BelreVia.Metro.Dialogs
{
  public class WorkspaceTreeItemViewModel : TreeViewItemViewModel
  {
    /// <summary>
    /// Set only by the manual constructor; when true, chapters become leaves and their articles are
    /// skipped.
    /// </summary>
    private readonly bool _onlyWithChapter;

    public WorkspaceTreeItemViewModel(string content) : base(TreeViewItemType.Container, null, content)
    {
    }

    public WorkspaceTreeItemViewModel(WorkspaceTreeItemViewModel parent, ManualViewModel content, bool onlyWithChapter = false) : base(TreeViewItemType.Container, parent, content)
    {
      _onlyWithChapter = onlyWithChapter;
    }

    public WorkspaceTreeItemViewModel(WorkspaceTreeItemViewModel parent, ManualChapterViewModel content, TreeViewItemType type = TreeViewItemType.Container) : base(type, parent, content)
    {
    }

    public WorkspaceTreeItemViewModel(WorkspaceTreeItemViewModel parent, ArticleReferenceViewModel content) : base(TreeViewItemType.Leaf, parent, content)
    {
    }

    public override object Id
    {
      get
      {
        var content = Content;
        if (content is ManualViewModel) return ((ManualViewModel) content).OriginalFilePath;
        if (content is ManualChapterViewModel) return ((ManualChapterViewModel) content).Id;
        if (content is ArticleReferenceViewModel) return ((ArticleReferenceViewModel) content).OriginalFilePath;
        return content;
      }
    }

    public override Task LoadChildren(bool force = true)
    {
        try
        {
            var model = Content as ManualViewModel;
            if (model != null)
            {
                // DummyChild is removed before the real chapters are added.
                Children.Remove(DummyChild);
                var pdf = (DocumentManual)PdFile.Open(model.OriginalFilePath);
                foreach (var chapter in pdf.Chapters)
                {
                    var chapterModel = chapter.ToViewModel();
                    var item = new WorkspaceTreeItemViewModel(this, chapterModel, _onlyWithChapter? TreeViewItemType.Leaf: TreeViewItemType.Container);

                    // Cleared so the chapter holds only the article leaves added below, or nothing
                    // when _onlyWithChapter is set.
                    item.Children.Clear();
                    if (!_onlyWithChapter)
                    {
                        foreach (var article in chapter.Articles)
                        {
                            item.Children.Add(new WorkspaceTreeItemViewModel(item, article.ToViewModel(chapterModel)));
                        }
                    }
                    Children.Add(item);
                }

                OnChildrenLoaded();
            }
        }
        catch (Exception)
        {
        }
      // Non-manual nodes and failed loads also reach the base call; an exception inside the try is
      // discarded, keeping any chapters already added.
      return base.LoadChildren();
    }
  }
}
