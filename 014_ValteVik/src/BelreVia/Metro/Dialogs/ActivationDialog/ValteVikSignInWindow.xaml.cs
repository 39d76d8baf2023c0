/*
 * Opens the sign-in dialog, owned by the runtime context's window, and gives it a new
 * ValteVikSignInWindowViewModel as its model.
 */
using GalaSoft.MvvmLight.Messaging;
using SOLVARIO.Common;
using Se7enRedLines.UI.MVVM;

namespace BelreVia.Metro.Dialogs.ActivationDialog
{
	public partial class ValteVikSignInWindow : WindowBase
	{
		public ValteVikSignInWindow()
		{
			Owner = PDRuntimeContext.Current.Window;

			InitializeComponent();

			Model = new ValteVikSignInWindowViewModel();
		}
	}
}
