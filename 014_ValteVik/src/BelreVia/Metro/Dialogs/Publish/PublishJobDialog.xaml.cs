/*
 * Publish dialog window. Both constructors make the PDRuntimeContext window its Owner before
 * InitializeComponent, then attach a PublishJobDialogViewModel, with the two-argument form passing
 * the title and job through.
 */
using SOLVARIO.Common;
using SOLVARIO.Common.Job;
using Se7enRedLines.UI.MVVM;

namespace BelreVia.Metro.Dialogs.Publish
{
  public partial class PublishJobDialog
  {
    public PublishJobDialog()
    {
        Owner = (System.Windows.Window)PDRuntimeContext.Current.Window;
        InitializeComponent();
      Model = new PublishJobDialogViewModel();
    }

    public PublishJobDialog(string title, OutputJob job)
    {
        Owner = (System.Windows.Window)PDRuntimeContext.Current.Window;
        InitializeComponent();
      Model = new PublishJobDialogViewModel(title, job);
    }
  }
}
