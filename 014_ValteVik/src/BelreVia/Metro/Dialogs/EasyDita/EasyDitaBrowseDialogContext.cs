/*
 * Carries the settings for one browse dialog session: the account to browse, a predicate that
 * decides whether OK is enabled for an item, and a handler whose true result closes the dialog,
 * plus a title, a folder-only mode and an item to preselect.
 */
using System;
using SOLVARIO.Common.Data;
using SOLVARIO.Outputs.Remote.EasyDita;


namespace BelreVia.Metro.Dialogs.EasyDita
{
    public class EasyDitaBrowseDialogContext
    {
        public EasyDitaBrowseDialogContext(EasyDitaAccount account, 
            Func<RepositoryItem, bool> canDoOk, 
            Func<RepositoryItem, bool> onOk
        )
        {
            Account = account;
            CanDoOk = canDoOk;
            OnOk = onOk;
        }

        public EasyDitaAccount Account { get; protected set; }
        public Func<RepositoryItem, bool> CanDoOk { get; protected set; }
        public Func<RepositoryItem, bool> OnOk { get; protected set; }

        public string Title { get; set; }
        public bool OnlyFolder { get; set; }

        public RepositoryItem Selected { get; set; }
    }
}
