using System.CodeDom.Compiler;
using System.Windows.Controls;
using Se7enRedLines.UI.MVVM;

namespace BelreVia.Metro
{
	/// <summary>
	/// Startup Page
	/// </summary>
	public partial class StartupPage
	{
		/// <summary>
		/// Ctor
		/// </summary>
		public StartupPage()
		{
			InitializeComponent();

			// The model is created after InitializeComponent, matching the other windows.
			Model = new StartupPageViewModel();
		}
	}
}
