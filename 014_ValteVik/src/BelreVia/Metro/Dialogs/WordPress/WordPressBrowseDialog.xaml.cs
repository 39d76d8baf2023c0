/*
 * Window code-behind: parents itself to the running application's window, loads its markup, then
 * attaches a new WordPressBrowseDialogViewModel.
 */
using System.Windows;
using System.Windows.Controls;
using SOLVARIO.Common;

namespace BelreVia.Metro.Dialogs.WordPress
{
    public partial class WordPressBrowseDialog
    {
        #region Constructors

        public WordPressBrowseDialog()
        {
            Owner = PDRuntimeContext.Current.Window;

            InitializeComponent();

            Model = new WordPressBrowseDialogViewModel();
        }

        #endregion
        #region Functions

        /// <summary>
        /// On every tree selection change, returns keyboard focus to the tree and scrolls it into
        /// view.
        /// </summary>
        private void Treeview_OnSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            treeview.Focus();
            treeview.BringIntoView();
        }

        #endregion
    }
}
