/*
 * Window that hosts a BrowseDialogViewModel. Model and SelectedNode read through to that model,
 * and ShowDialog(context) hands the context to the model's OnShow before the modal loop starts, so
 * the tree is filled before the window appears.
 */
using System.ComponentModel;
using System.Windows;
using BelreVia.Metro.Dialogs.GenericBrowseDialogs;
using Se7enRedLines.UI.MVVM;

namespace BelreVia.Metro.Dialogs
{
  public class BrowseDialog : WindowBase
  {
    public new BrowseDialogViewModel Model
    {
      get { return (BrowseDialogViewModel) base.Model; }
      set { base.Model = value; }
    }

    public TreeViewItemViewModel SelectedNode
    {
      get { return Model.SelectedNode; }
    }

    public new bool? ShowDialog(object context)
    {
      Model.OnShow(context);
      return base.ShowDialog();
    }

    protected override void OnClosing(CancelEventArgs e)
    {
      base.OnClosing(e);
    }
  }
}
