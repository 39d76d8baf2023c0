/*
 * Code-behind for the Confluence account dialog. It sets the owner window, loads the XAML and
 * attaches a view model that carries the account, or null when a new account is being added.
 */
using System.Windows;
using SOLVARIO.Common;
using Se7enRedLines.UI.MVVM;
using SOLVARIO.Common.Data;

namespace BelreVia.Metro.Dialogs.Confluence
{
    /// <summary>
    /// Interaction logic for ConfluenceAccountWindow.xaml
    /// </summary>
    public partial class ConfluenceAccountWindow : WindowBase
    {
        /// <summary>
        /// Passes null as the account, so the view model opens in add mode.
        /// </summary>
        public ConfluenceAccountWindow() : this(null) { }

        public ConfluenceAccountWindow(ConfluenceAccount account)
        {
            // The owner is taken from the runtime context and is set before the XAML is loaded.
            this.Owner = PDRuntimeContext.Current.Window;
            InitializeComponent();

            Model = new ConfluenceAccountWindowViewModel(account);
        }
    }
}
