/*
 * Manual-chapter picker built on BrowseDialogViewModel. OnShow takes a ManualBrowseDialogContext,
 * copies its Title and adds one node per workspace manual to Root. Selection changes arrive
 * through the selection.changed event, which stores the node and enables OK only when the
 * context's CanDoOk accepts it. DoOk passes the selected node to the context's OnOk and closes the
 * window only if that returns true.
 */
using System.Linq;
using GalaSoft.MvvmLight.Command;
using SOLVARIO.Common;
using SOLVARIO.Common.Data;
using SOLVARIO.Core.UI;
using SOLVARIO.UI.Data;
using BelreVia.Metro.Dialogs.GenericBrowseDialogs;
using Se7enRedLines.UI.MVVM;

namespace BelreVia.Metro.Dialogs.ManualBrowse
{
    public class ManualBrowseDialogViewModel : BrowseDialogViewModel
  {
    private string _title;

    public ManualBrowseDialogViewModel()
    {
    }

    #region properties

    public const string EventSelectionChanged = "selection.changed";
    private ManualBrowseDialogContext _context;

    public string Title
    {
      get { return _title; }
      set { base.Set(() => Title, ref _title, value); }
    }

    #endregion properties

    #region overrides

    protected override void Initialize()
    {
        base.Initialize();

      // Placeholder title; OnShow replaces it with the context's Title.
      Title = "Hello world!";

      AddEvent<TreeViewItemViewModel>(EventSelectionChanged, OnSelectionChanged);
    }

    private void OnSelectionChanged(TreeViewItemViewModel item)
    {
      SelectedNode = item;

      if (SelectedNode == null)
      {
        ChangeCommandState(CommandOk, false);
        return;
      }

        // A selected node that is not a ManualTreeItemViewModel reaches CanDoOk as null.
        var canExecute = _context.CanDoOk(item as ManualTreeItemViewModel);
      ChangeCommandState(CommandOk, canExecute);
    }

    protected override void DoOk()
    {
      if (SelectedNode == null)
      {
        PDMessageBox.Info("Incorrect", "You need to select a chapter");
        return;
      }

        var close = _context.OnOk(SelectedNode as ManualTreeItemViewModel);
      if (close)
        Window.Close();
    }

    protected internal override void OnShow(object navContext)
    {
        // The cast throws InvalidCastException for any other context type; Root is appended to
        // here, not replaced.
        _context = (ManualBrowseDialogContext)navContext;
      Title = _context.Title;

      foreach (var man in CoreGlobal.Workspace.Manuals.Select(m => m.ToViewModel()))
      {
        Root.Add(new ManualTreeItemViewModel(man, _context.OnlyWithChapter));
      }
    }

    protected override void InitializeDesignTime()
    {
      Title = "Test header of the dialog!";
    }

    #endregion overrides
  }
}
