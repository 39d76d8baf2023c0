/*
 * Code-behind for the Dropbox account dialog. It sets the owner, loads the XAML and attaches a
 * view model for the given account, or null for add mode.
 */
using System.Windows;
using Se7enRedLines.UI.MVVM;
using SOLVARIO.Common;
using SOLVARIO.Common.Data;

namespace BelreVia.Metro.Dialogs.Dropbox
{
    /// <summary>
    /// Interaction logic for DropboxAccountWindow.xaml
    /// </summary>
    public partial class DropboxAccountWindow : WindowBase
    {
        /// <summary>
        /// Null selects add mode in the view model.
        /// </summary>
        public DropboxAccountWindow() : this(null) { }

        public DropboxAccountWindow(DropboxAccount account)
        {
            this.Owner = PDRuntimeContext.Current.Window;
            InitializeComponent();

            Model = new DropboxAccountWindowViewModel(account);
        }
    }
}
