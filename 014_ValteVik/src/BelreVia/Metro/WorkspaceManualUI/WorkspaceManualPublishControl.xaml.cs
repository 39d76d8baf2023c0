/*
 * Hosts a manual publish view in WPF and links it to its view model. The constructor creates a
 * WorkspaceManualPublishControlViewModel and makes it the Model. Any later value bound to the
 * Manual dependency property is copied into Model.Manual. When the control loads outside design
 * mode, it asks the model to refresh its share options.
 */
using SOLVARIO.Common;
using SOLVARIO.Common.Data;
using Se7enRedLines.UI.MVVM; 
using System.Windows;
using System.Windows.Controls;
using GalaSoft.MvvmLight;
using SOLVARIO.UI.Data;

namespace BelreVia.Metro.WorkspaceManualUI
{
    public partial class WorkspaceManualPublishControl : UserControlBase
    {
        /// <summary>
        /// The change callback casts the sender back to this control, so a change made from a
        /// binding or from code reaches OnManualChanged.
        /// </summary>
        public static readonly DependencyProperty ManualProperty =
            DependencyProperty.Register(
                "Manual",
                typeof(ManualViewModel),
                typeof(WorkspaceManualPublishControl),
                new PropertyMetadata(null,
                  (o, args) => ((WorkspaceManualPublishControl)o).OnManualChanged((ManualViewModel)args.OldValue, (ManualViewModel)args.NewValue)));

        /// <summary>
        /// Hides the base Model with a typed view of the same storage; the getter casts, so any
        /// other model type put in base.Model fails here.
        /// </summary>
        public new WorkspaceManualPublishControlViewModel Model
        {
            get { return (WorkspaceManualPublishControlViewModel)base.Model; }
            set { base.Model = value; }
        }

        public ManualViewModel Manual
        {
            get { return (ManualViewModel)GetValue(ManualProperty); }
            set { SetValue(ManualProperty, value); }
        }

        public WorkspaceManualPublishControl()
        {
            InitializeComponent();
            // The model must exist before Manual is set, because OnManualChanged writes into it.
            Model = new WorkspaceManualPublishControlViewModel();
            Loaded += OnLoaded;
        }

        /// <summary>
        /// Reads the Manual property, not the arguments; by the time this callback runs, Manual
        /// already holds newValue.
        /// </summary>
        private void OnManualChanged(ManualViewModel oldValue, ManualViewModel newValue)
        {
            Model.Manual = Manual;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (!Model.IsInDesignMode)
            {
                Model.RefreshShareOptions();
            }
        }
    }
}
