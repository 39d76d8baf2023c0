/*
 * Code-behind for the How-To browse dialog: the main window owns it, it creates its view model,
 * and it focuses the tree and brings it into view whenever the selection changes.
 */
using System.Windows;
using System.Windows.Controls;
using SOLVARIO.Common;
using Se7enRedLines.UI.MVVM;

namespace BelreVia.Metro.Dialogs.HowTo
{
	public partial class HowToBrowseDialog : BrowseDialog
	{
		public HowToBrowseDialog()
		{
			Owner = PDRuntimeContext.Current.Window;
			InitializeComponent();
			Model = new HowToBrowseDialogViewModel();
		}

		private void Treeview_OnSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			treeview.Focus();
			treeview.BringIntoView();
		}
	}
}
