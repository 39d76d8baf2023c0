/*
 * Window code-behind that attaches a new ManualBrowseDialogViewModel after InitializeComponent.
 */
namespace BelreVia.Metro.Dialogs.ManualBrowse
{
  public partial class ManualBrowseDialog
  {
    public ManualBrowseDialog()
    {
      InitializeComponent();
      Model = new ManualBrowseDialogViewModel();
    }
  }
}
