/*
 * Hosts the export job window. Each constructor makes the runtime's main window the owner, loads
 * the XAML, and then attaches a view model, passing the title and job when they are given.
 */
using Se7enRedLines.UI.MVVM;
using SOLVARIO.Common;
using SOLVARIO.Common.Job;


namespace BelreVia.Metro.Dialogs.Export
{
    public partial class ExportJobDialog : WindowBase
    {
        public ExportJobDialog()
        {
            Owner = PDRuntimeContext.Current.Window;
            InitializeComponent();
            Model = new ExportJobDialogViewModel();
        }

        public ExportJobDialog(string title, OutputJob job)
        {
            Owner = PDRuntimeContext.Current.Window;
            InitializeComponent();
            Model = new ExportJobDialogViewModel(title, job);
        }
    }
}
