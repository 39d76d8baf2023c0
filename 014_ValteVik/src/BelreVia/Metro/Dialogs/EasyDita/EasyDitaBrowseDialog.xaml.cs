/*
 * Code-behind for the repository browse dialog: it parents the window to the runtime's main
 * window, loads the XAML and attaches its view model.
 */
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using GalaSoft.MvvmLight.Ioc;
using SOLVARIO.Common;
using SOLVARIO.Common.Data;
using Se7enRedLines;
using Se7enRedLines.UI;
using Se7enRedLines.UI.MVVM;
using SOLVARIO.Core.UI;


namespace BelreVia.Metro.Dialogs.EasyDita
{
    public partial class EasyDitaBrowseDialog : BrowseDialog
    {
        public EasyDitaBrowseDialog()
        {
            Owner = PDRuntimeContext.Current.Window;

            InitializeComponent();

            Model = new EasyDitaBrowseDialogViewModel();
        }

        /// <summary>
        /// On each selection change the tree takes focus again and is scrolled into view.
        /// </summary>
        private void Treeview_OnSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            treeview.Focus();
            treeview.BringIntoView();
        }
    }
}
