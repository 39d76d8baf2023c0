/*
 * Code-behind for the Confluence browse dialog window: it owns itself to the runtime's current
 * window, builds the XAML content and attaches a fresh view model, refocusing the tree after each
 * selection change.
 */
using System.Windows;
using System.Windows.Controls;
using SOLVARIO.Common;

namespace BelreVia.Metro.Dialogs.Confluence
{
    /// <summary>
    /// Interaction logic for ConfluenceBrowseDialog.xaml
    /// </summary>
    public partial class ConfluenceBrowseDialog
    {

        public ConfluenceBrowseDialog()
        {
            // Owner is assigned before the XAML is built, so the dialog is tied to the current
            // runtime window from construction on.
            Owner = PDRuntimeContext.Current.Window;
            InitializeComponent();
            Model = new ConfluenceBrowseDialogViewModel();
        }

        private void Treeview_OnSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            treeview.Focus();
            treeview.BringIntoView();
        }
    }
}
