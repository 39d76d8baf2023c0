/*
 * Carries what a caller hands to the Confluence browse dialog: the account to browse, a predicate
 * that enables OK for an item, a callback run on OK whose true result closes the dialog, a title,
 * and an item to reselect.
 */
using System;
using SOLVARIO.Common.Data;
using SOLVARIO.Outputs.Remote.Confluence;

namespace BelreVia.Metro.Dialogs.Confluence
{
    public class ConfluenceBrowseDialogContext
    {
        public ConfluenceBrowseDialogContext(ConfluenceAccount account, Func<ConfluenceItem, bool>  canDoOk, Func<ConfluenceItem, bool> onOk)
        {
            Account = account;
            CanDoOk = canDoOk;
            OnOk = onOk;
        }

        public ConfluenceAccount Account { get; protected set; }

        public Func<ConfluenceItem, bool> CanDoOk { get; protected set; }

        public Func<ConfluenceItem, bool> OnOk { get; protected set; }
        
        public string Title { get; set; }

        /// <summary>
        /// Item whose id path is reselected in the tree when spaces load; null starts with nothing
        /// selected.
        /// </summary>
        public ConfluenceItem Selected { get; set; }
    };
}
