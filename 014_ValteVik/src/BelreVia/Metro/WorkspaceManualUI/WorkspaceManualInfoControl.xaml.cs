/*
 * Gives the manual info panel its own view model and copies each new Manual value from the bound
 * dependency property into it. A null value is passed on unchanged. Changes of the Manual property
 * are the only thing that reaches the view model; the rest works through the view model's own
 * commands and events.
 */
using System.Windows;

using Se7enRedLines.UI.MVVM;

namespace BelreVia.Metro.WorkspaceManualUI
{
	public partial class WorkspaceManualInfoControl
	{
		public WorkspaceManualInfoControl()
		{
			InitializeComponent();
			Model = new WorkspaceManualInfoControlViewModel();
		}

		public new WorkspaceManualInfoControlViewModel Model
		{
			get { return (WorkspaceManualInfoControlViewModel) base.Model; }
			set { base.Model = value; }
		}

		public static readonly DependencyProperty ManualProperty = DependencyProperty.Register(
			"Manual", typeof (SOLVARIO.UI.Data.ManualViewModel), typeof (WorkspaceManualInfoControl), new PropertyMetadata(null,
				(o, args) => ((WorkspaceManualInfoControl) o).OnManualChanged((SOLVARIO.UI.Data.ManualViewModel)args.OldValue, (SOLVARIO.UI.Data.ManualViewModel)args.NewValue)
			)
		);

		public SOLVARIO.UI.Data.ManualViewModel Manual
		{
			get { return (SOLVARIO.UI.Data.ManualViewModel)GetValue(ManualProperty); }
			set { SetValue(ManualProperty, value); }
		}

		private void OnManualChanged(SOLVARIO.UI.Data.ManualViewModel oldValue, SOLVARIO.UI.Data.ManualViewModel newValue)
		{
			// The view model's Manual setter does the subscription work, so every binding change
			// reaches it here.
			Model.Manual = newValue;
		}
	}
}
