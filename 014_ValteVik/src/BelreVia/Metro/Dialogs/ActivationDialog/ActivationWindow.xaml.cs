/*
 * Opens the activation dialog, owned by the runtime context's window, and gives it a new
 * ActivationWindowViewModel as its model.
 */
using System.Windows;
using SOLVARIO.Common;
using Se7enRedLines.UI.MVVM;

namespace BelreVia.Metro.Dialogs.ActivationDialog
{
	public partial class ActivationWindow : WindowBase
	{
		public ActivationWindow()
		{
			Owner = PDRuntimeContext.Current.Window;

			InitializeComponent();

			Model = new ActivationWindowViewModel();
		}
	}
}
