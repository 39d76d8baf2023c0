/*
 * Base view model for tree-browsing dialogs. It holds the Root node collection and the
 * SelectedNode, and registers the ok and cancel commands in Initialize. DoOk and DoCancel set the
 * window's DialogResult to true or false and close it. OnShow is an empty hook that derived models
 * override to read the context passed to BrowseDialog.ShowDialog and fill Root.
 * InitializeDesignTime builds a fixed three-level sample tree for the designer.
 */
using System.Collections.ObjectModel;
using BelreVia.Metro.Dialogs.GenericBrowseDialogs;
using Se7enRedLines.UI.MVVM;

namespace BelreVia.Metro.Dialogs
{
  public class BrowseDialogViewModel : WindowViewModel
  {
    private TreeViewItemViewModel _selectedNode;
    private ObservableCollection<TreeViewItemViewModel> _root;
    /// <summary>
    /// Command keys; derived models pass CommandOk to ChangeCommandState to enable or disable OK.
    /// </summary>
    public const string CommandOk = "ok";
    public const string CommandCancel = "cancel";

    public TreeViewItemViewModel SelectedNode
    {
      get { return _selectedNode; }
      set { base.Set(() => SelectedNode, ref _selectedNode, value); }
    }

    public ObservableCollection<TreeViewItemViewModel> Root
    {
      get { return _root; }
      set { base.Set(() => Root, ref _root, value); }
    }

    protected override void Initialize()
    {
      base.Initialize();

      // A fresh empty collection, so derived OnShow code can add nodes to Root straight away.
      Root = new ObservableCollection<TreeViewItemViewModel>();

      AddCommand(CommandOk, DoOk, false, true);
      AddCommand(CommandCancel, DoCancel);
    }

    protected virtual void DoOk()
    {
      // ShowDialog returns the DialogResult set here.
      Window.DialogResult = true;
      Window.Close();
    }

    protected virtual void DoCancel()
    {
      Window.DialogResult = false;
      Window.Close();
    }

    protected internal virtual void OnShow(object navContext)
    {
    }

    protected override void InitializeDesignTime()
    {
      Root = new ObservableCollection<TreeViewItemViewModel>()
      {
        new DesignTimeTreeViewItem(TreeViewItemType.Container, null, "Level1 - 1" ){ IsExpanded = true},
        new DesignTimeTreeViewItem(TreeViewItemType.Container, null, "Level1 - 2" ) {IsExpanded = true},
        new DesignTimeTreeViewItem(TreeViewItemType.Container, null, "Level1 - 3" ) {IsExpanded = false}
      };

      {
        var item = Root[0];
        item.Children.Clear();
        item.Children.Add(new DesignTimeTreeViewItem(TreeViewItemType.Container, item, "Level2 - 1 - 1") { IsExpanded = true });
        item.Children.Add(new DesignTimeTreeViewItem(TreeViewItemType.Container, item, "Level2 - 1 - 2"){IsExpanded = false });
      }

      {
        var item = Root[1];
        item.Children.Clear();
        item.Children.Add(new DesignTimeTreeViewItem(TreeViewItemType.Container, item, "Level2 - 2 - 1") { IsExpanded = true });
        item.Children.Add(new DesignTimeTreeViewItem(TreeViewItemType.Container, item, "Level2 - 2 - 2") { IsExpanded = false });

        // Descends into the first second-level child so the sample reaches a third level, where
        // one node starts selected.
        item = item.Children[0];
        item.Children.Clear();
        item.Children.Add(new DesignTimeTreeViewItem(TreeViewItemType.Container, item, "Level3 - 2 - 1 - 1") { IsExpanded = true });
        item.Children.Add(new DesignTimeTreeViewItem(TreeViewItemType.Container, item, "Level3 - 2 - 1 - 2") { IsExpanded = true, IsSelected = true });

      }
    }


    private class DesignTimeTreeViewItem : TreeViewItemViewModel
    {
      public DesignTimeTreeViewItem(TreeViewItemType type, TreeViewItemViewModel parent, object content) : base(type, parent, content)
      {
      }

      /// <summary>
      /// Design-time nodes have no backing data, so each read of Id yields a new Guid.
      /// </summary>
      public override object Id
      {
        get { return System.Guid.NewGuid(); }
      }
    }
  }
}
