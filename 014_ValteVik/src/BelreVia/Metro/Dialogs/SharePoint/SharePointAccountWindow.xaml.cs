/*
 * Dialog window owned by the application's main window that edits the given SharePoint account, or
 * adds a new one when the account is null, through its view model.
 */
using SOLVARIO.Common;
using SOLVARIO.Common.Data;
using Se7enRedLines.UI.MVVM;

namespace BelreVia.Metro.Dialogs.SharePoint {
    public partial class SharePointAccountWindow : WindowBase {
        #region Constructors
        public SharePointAccountWindow()
            : this(null)
		{

		}

		public SharePointAccountWindow(SharePointAccount account)
		{
			Owner = PDRuntimeContext.Current.Window;
			InitializeComponent();
			this.Model = new SharePointAccountWindowViewModel(account);

		}
        #endregion
    }
}
