/*
 * Code-behind for the account editor window: it parents the window to the runtime's main window,
 * loads the XAML, then attaches a view model built from the given account.
 */
using System.CodeDom.Compiler;
using GalaSoft.MvvmLight.Ioc;
using SOLVARIO.Common;
using SOLVARIO.Common.Data;
using Se7enRedLines;
using Se7enRedLines.UI.MVVM;
using System.Windows;
using SOLVARIO.Outputs.Remote.EasyDita;
using SOLVARIO.Core.UI;
using System.Windows.Controls;

namespace BelreVia.Metro.Dialogs.EasyDita
{
    public partial class EasyDitaAccountWindow : WindowBase
    {
        /// <summary>
        /// The parameterless form opens the window in add mode by passing a null account.
        /// </summary>
        public EasyDitaAccountWindow() : this(null) {}

        public EasyDitaAccountWindow(SOLVARIO.Common.Data.EasyDitaAccount account)
        {
            Owner = PDRuntimeContext.Current.Window;

            InitializeComponent();

            Model = new EasyDitaAccountWindowViewModel(account);
        }
    }
}
