/*
 * Window for browsing manuals. The constructor makes the runtime's main window the owner, loads
 * the XAML and attaches a new ManualBrowseDialogViewModel.
 */
using System.Windows;
using System.Windows.Controls;
using BelreVia.Metro.Dialogs.GenericBrowseDialogs;
using SOLVARIO.UI.Data;
using SOLVARIO.Core;
using SOLVARIO.Common;
using SOLVARIO.Common.Data;
using SOLVARIO.Common.FileSystem;

namespace BelreVia.Metro.Dialogs.ManualBrowse
{
    public partial class ManualBrowseDialog : BrowseDialog
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ManualBrowseDialog"/> class.
        /// </summary>
        public ManualBrowseDialog()
        {
            Owner = PDRuntimeContext.Current.Window;
            InitializeComponent();
            Model = new ManualBrowseDialogViewModel();
        }

        private void Treeview_OnSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Brings the whole tree control into view rather than the newly selected item.
            treeview.BringIntoView();
        }
    }
}
