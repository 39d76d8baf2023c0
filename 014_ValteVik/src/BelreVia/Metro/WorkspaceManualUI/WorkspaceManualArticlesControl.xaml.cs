/*
 * Keeps its own articles view model in sync with the bound Manual property and lets the user
 * reorder articles by dragging in the list. A change to the Manual dependency property is passed
 * straight into the view model. A drop is turned into an insert index and offset against the list,
 * and the dropped article references are handed to the view model to move. The list's collection
 * view is then refreshed so the new order shows.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SOLVARIO.UI;
using SOLVARIO.UI.Data;
using Se7enRedLines.UI.MVVM;

namespace BelreVia.Metro.WorkspaceManualUI
{
  /// <summary>
  /// Interaction logic for WorkspaceManualArticlesControl.xaml
  /// </summary>
  public partial class WorkspaceManualArticlesControl
  {
    public WorkspaceManualArticlesControl()
    {
      InitializeComponent();
      Model = new WorkspaceManualArticlesControlViewModel();
      // Drops reach OnDrop only through this subscription.
      dragDropBehavior.Drop += OnDrop;
    }

    public new WorkspaceManualArticlesControlViewModel Model
    {
      get { return (WorkspaceManualArticlesControlViewModel)base.Model; }
      set { base.Model = value; }
    }

    /// <summary>
    /// Its change callback forwards every new value, including null, to the view model.
    /// </summary>
    public static readonly DependencyProperty ManualProperty =
      DependencyProperty.Register("Manual", typeof(ManualViewModel), typeof(WorkspaceManualArticlesControl),
        new PropertyMetadata(null, (o, args) => ((WorkspaceManualArticlesControl)o).OnManualChanged((ManualViewModel)args.OldValue, (ManualViewModel)args.NewValue)));

    public ManualViewModel Manual
    {
      get { return (ManualViewModel)GetValue(ManualProperty); }
      set { SetValue(ManualProperty, value); }
    }

    private void OnManualChanged(ManualViewModel oldValue, ManualViewModel newValue)
    {
      Model.Manual = newValue;
    }

    private void OnDrop(object sender, PDListBoxDropEventArgs e)
    {
      PDListBoxDragDropContext dragDropContext = e.DragDropContext;
      // The raw drop point is resolved against the list before the insert index and offset are
      // computed from it.
      PDListBoxDropPointContext dropPointContext = PDListBoxDropHelper.ToDropPointContext(e.RawDropPointContext, listbox);
      var collectionView = listbox.GetCollectionView();
      int index;
      int offset;
      PDListBoxDropHelper.GetItemInsertContext(listbox, dropPointContext, dragDropContext.Data, out index, out offset);
      // Only article references are moved; any other dropped items are ignored.
      ArticleReferenceViewModel[] stepsToMove = dragDropContext.Data.OfType<ArticleReferenceViewModel>().ToArray();
      Model.DoMoveSteps(stepsToMove, index, offset);
      // Refreshing re-reads the reordered items into the view.
      collectionView.Refresh();
    }
  }
}
