/*
 * Gives the export panel its own view model, passes the bound Manual into that view model, and
 * asks it to refresh its export options once the control has loaded. The Loaded step is skipped
 * when the view model reports design mode.
 */
using System.Windows;
using Se7enRedLines.UI.MVVM;

namespace BelreVia.Metro.WorkspaceManualUI
{
	public partial class WorkspaceManualExportControl
	{
		public WorkspaceManualExportControl()
		{
			InitializeComponent();
			// The view model is created after InitializeComponent, and each control instance owns
			// its own view model.
			Model = new WorkspaceManualExportControlViewModel();
			Loaded += OnLoaded;
		}

		/// <summary>
		/// Hides the base Model with a typed view. The cast throws if base.Model holds any other
		/// type.
		/// </summary>
		public new WorkspaceManualExportControlViewModel Model
		{
			get { return (WorkspaceManualExportControlViewModel) base.Model; }
			set { base.Model = value; }
		}

		public static readonly DependencyProperty ManualProperty = DependencyProperty.Register(
			"Manual", typeof (SOLVARIO.UI.Data.ManualViewModel), typeof (WorkspaceManualExportControl), new PropertyMetadata(null,
				(o, args) => ((WorkspaceManualExportControl) o).OnManualChanged((SOLVARIO.UI.Data.ManualViewModel)args.OldValue, (SOLVARIO.UI.Data.ManualViewModel)args.NewValue)
			)
		);

		public SOLVARIO.UI.Data.ManualViewModel Manual
		{
			get { return (SOLVARIO.UI.Data.ManualViewModel)GetValue(ManualProperty); }
			set { SetValue(ManualProperty, value); }
		}

		private void OnManualChanged(SOLVARIO.UI.Data.ManualViewModel oldValue, SOLVARIO.UI.Data.ManualViewModel newValue)
		{
			// Inside a property-changed callback, GetValue already returns the new value, so
			// Manual here equals newValue.
			Model.Manual = Manual;
		}

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			// In the designer there is no live data to fetch, so the refresh is skipped there.
			if (!Model.IsInDesignMode)
			{
				Model.RefreshExportOptions();
			}
		}
	}
}
