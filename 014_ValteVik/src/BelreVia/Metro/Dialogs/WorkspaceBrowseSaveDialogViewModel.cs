/*
 * Save dialog model that lets the user pick a workspace node and enter a Name. OnShow reads a
 * WorkspaceBrowseSaveDialogContext, sets Title and Name from it, and rebuilds Root with an empty
 * Articles container and a Manuals container holding one node per workspace manual. The
 * selection.changed and changed events both recheck the context's CanDoOk with the current node
 * and Name to enable or disable OK. DoOk closes the window only when the context's OnOk returns
 * true.
 */
using System.Collections.ObjectModel;
using System.Linq;
using GalaSoft.MvvmLight.Command;
using SOLVARIO.Common;
using SOLVARIO.Common.Data;
using SOLVARIO.Core.UI;
using SOLVARIO.UI.Data;
using BelreVia.Metro.Dialogs.GenericBrowseDialogs;
using Se7enRedLines.UI.MVVM;

namespace BelreVia.Metro.Dialogs
{
  public class WorkspaceBrowseSaveDialogViewModel : BrowseDialogViewModel
  {
    private string _title;
    private string _name;

    public const string EventChanged = "changed";
    public const string EventSelectionChanged = "selection.changed";
    private WorkspaceBrowseSaveDialogContext _context;

    public string Title
    {
      get { return _title; }
      set { base.Set(() => Title, ref _title, value); }
    }

    public string Name
    {
      get { return _name; }
      set { base.Set(() => Name, ref _name, value); }
    }

    protected override void Initialize()
    {
      base.Initialize();

      AddEvent<TreeViewItemViewModel>(EventSelectionChanged, OnSelectionChanged);
      // The changed event carries no node, so Changed reuses SelectedNode, letting OK be rechecked
      // with a new Name and the same node.
      AddEvent(EventChanged, Changed);
    }

    private void Changed()
    {
      OnSelectionChanged(SelectedNode);
    }

    private void OnSelectionChanged(TreeViewItemViewModel item)
    {
      SelectedNode = item;

      if (SelectedNode == null)
      {
        ChangeCommandState(CommandOk, false);
        return;
      }

      // Root-level nodes are WorkspaceTreeItemViewModel too, so CanDoOk can receive the Articles
      // or Manuals container.
      var canExecute = _context.CanDoOk(item as WorkspaceTreeItemViewModel, Name);
      ChangeCommandState(CommandOk, canExecute);
    }

    protected override void DoOk()
    {
      if (SelectedNode == null)
      {
        PDMessageBox.Info("Incorrect", "You need to select a chapter");
        return;
      }

      var close = _context.OnOk(SelectedNode as WorkspaceTreeItemViewModel, Name);
      if (close)
        Window.Close();
    }

    protected internal override void OnShow(object navContext)
    {
      _context = (WorkspaceBrowseSaveDialogContext) navContext;
      Title = _context.Title;
      Name = _context.DefaultName;

      // Root is replaced, so a second OnShow does not duplicate the nodes.
      Root = new ObservableCollection<TreeViewItemViewModel>();
      var logic = new WorkspaceTreeItemViewModel("Articles");
      logic.Children.Clear();
      Root.Add(logic);

      var containerManuals = new WorkspaceTreeItemViewModel("Manuals");
        Root.Add(containerManuals);
        containerManuals.Children.Clear();
        foreach (var man in CoreGlobal.Workspace.Manuals.Select((m => m.ToViewModel())))
        {
            // onlyWithChapter is true, so a manual expands to chapter leaves without articles.
            containerManuals.Children.Add(new WorkspaceTreeItemViewModel(containerManuals, man, true));
        }
    }

    protected override void InitializeDesignTime()
    {
      Title = "Workspace browse dialog";
      Name = "New Guide";
    }
  }
}
