/*
 * Code-behind for the email account window: it parents the window to the runtime's main window,
 * loads the XAML and attaches a view model for the given account, where null means a new one.
 */
using System.CodeDom.Compiler;
using GalaSoft.MvvmLight.Ioc;
using SOLVARIO.Common;
using SOLVARIO.Common.Data;
using Se7enRedLines;
using Se7enRedLines.UI.MVVM;
using System.Windows;
using SOLVARIO.Core.UI;

namespace BelreVia.Metro.Dialogs.Email
{
    public partial class EmailAccountWindow : WindowBase
    {
        public EmailAccountWindow() : this(null) {}

        public EmailAccountWindow(EmailAccount account)
        {
            Owner = PDRuntimeContext.Current.Window;

            InitializeComponent();

            Model = new EmailAccountWindowViewModel(account);
        }
    }
}
