/*
 * Carries what the SharePoint browse dialog needs from its caller. It holds the account to browse
 * and the two callbacks that judge and accept a chosen item together with a file name. It also
 * holds an optional title, file name, folder-only flag, and an item to preselect, whose path is
 * used to reselect it.
 */
using System;
using SOLVARIO.Common.Data;
using SOLVARIO.Outputs.Remote.SharePoint;

namespace BelreVia.Metro.Dialogs.SharePoint
{
    public class SharePointBrowseDialogContext
    {
        public SharePointBrowseDialogContext(SharePointAccount account, Func<SharePointItem, string, bool> canDoOk, Func<SharePointItem, string, bool> onOk)
        {
            Account = account;
            CanDoOk = canDoOk;
            OnOk = onOk;
        }

        public SharePointAccount Account { get; protected set; }
        public Func<SharePointItem, string, bool> CanDoOk { get; protected set; }
        public Func<SharePointItem, string, bool> OnOk { get; protected set; }
        public string Title { get; set; }
        public bool OnlyFolder { get; set; }
        public string FileName { get; set; }
        public SharePointItem Selected { get; set; }
    }
}
