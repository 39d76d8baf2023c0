/*
 * Save-location window with the runtime window as Owner and a new
 * WorkspaceBrowseSaveDialogViewModel as model; selecting a tree item scrolls the tree view control
 * itself into view.
 */
using System.Windows.Controls;
using SOLVARIO.Common;
using BelreVia.Metro.Dialogs.GenericBrowseDialogs;

namespace BelreVia.Metro.Dialogs
{
  public partial class WorkspaceBrowseSaveDialog
  {
    public WorkspaceBrowseSaveDialog()
    {
      Owner = (System.Windows.Window)PDRuntimeContext.Current.Window;
      InitializeComponent();
      Model = new WorkspaceBrowseSaveDialogViewModel();
    }

    private void Treeview_OnSelectedItemChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<object> e)
    {
      treeview.BringIntoView();
    }
  }
}
