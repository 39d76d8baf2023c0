/*
 * Code-behind for the How-To account dialog: it sets the main window as owner, loads the XAML and
 * attaches a view model built from the given account, or from null when adding.
 */
using SOLVARIO.Common;
using SOLVARIO.Common.Data;
using Se7enRedLines.UI.MVVM;

namespace BelreVia.Metro.Dialogs.HowTo
{
	public partial class HowToAccountWindow : WindowBase
	{
		public HowToAccountWindow()
			: this(null)
		{
		}

		public HowToAccountWindow(HowToAccount account)
		{
			Owner = PDRuntimeContext.Current.Window;
			InitializeComponent();
			Model = new HowToAccountWindowViewModel(account);
		}
	}
}
