/*
 * Code-behind for the SharePoint folder browser: it is owned by the main window, loads its layout
 * and attaches a fresh browse view model.
 */
using System.Windows;
using System.Windows.Controls;
using SOLVARIO.Common;
using BelreVia.Metro.Dialogs.GenericBrowseDialogs;

namespace BelreVia.Metro.Dialogs.SharePoint {
    public partial class SharePointBrowseDialog : BrowseDialog {
        public SharePointBrowseDialog() {
            Owner = PDRuntimeContext.Current.Window;
            InitializeComponent();
            Model = new SharePointBrowseDialogViewModel();
        }

        /// <summary>
        /// Keeps keyboard focus on the tree and scrolls it into view each time the selection
        /// changes.
        /// </summary>
        void Treeview_OnSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e) {
            treeview.Focus();
            treeview.BringIntoView();
        }

    }
}
