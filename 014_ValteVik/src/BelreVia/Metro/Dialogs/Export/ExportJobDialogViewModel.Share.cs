using System;
using BelreVia.Metro.Models;

namespace BelreVia.Metro.Dialogs.Export
{
    // Moved verbatim from ExportJobDialogViewModel.cs: no command or view calls it, and the
    // DoShare(Guid, AccountViewModel) it hands on to exists in no version of the code here.
    public partial class ExportJobDialogViewModel
    {
        private void DoShare(Tuple<object, object> model)
        {
            DoShare((Guid)model.Item1, (AccountViewModel)model.Item2);
        }
    }
}
