/*
 * Backs the integrations settings view by mirroring the current workspace's service accounts into
 * an observable list and handling the add, edit and remove account commands. Initialize loads the
 * app data, resolves the messenger, registers the commands and subscribes to the account and
 * workspace messages. Every one of those messages rebuilds the list from
 * CoreGlobal.Workspace.Accounts. Adding and editing open a per-type account dialog modally, with
 * null for a new account and the stored account for an edit. Removal only asks for confirmation
 * and publishes a request, and design time fills the view with fixed sample data.
 */
#region

using System;
using System.Collections.ObjectModel;
using System.Linq;
using GalaSoft.MvvmLight.Messaging;
using SOLVARIO.Common;
using SOLVARIO.Common.Data;
using SOLVARIO.Core.UI;
using SOLVARIO.UI.Data;
using BelreVia.Metro.Dialogs.Confluence;
using BelreVia.Metro.Dialogs.Dropbox;
using BelreVia.Metro.Dialogs.Email;
using BelreVia.Metro.Dialogs.EasyDita;
using BelreVia.Metro.Dialogs.HowTo;
using BelreVia.Metro.Dialogs.ImageShack;
using BelreVia.Metro.Dialogs.SharePoint;
using BelreVia.Metro.Dialogs.WordPress;
using BelreVia.Metro.Models;
using Se7enRedLines;
using Se7enRedLines.UI.MVVM;
#endregion

namespace BelreVia.Metro.WorkspacePages.Settings
{
    public class WorkspaceSettingsIntegrationsControlViewModel : UserControlViewModel
    {
        /// <summary>
        /// Snapshot of the global app data; it is replaced with a new object when a workspace opens
        /// rather than updated in place.
        /// </summary>
        private AppDataViewModel _appData;
        /// <summary>
        /// View-model copies of the workspace accounts, rebuilt by ReloadAccounts, so rows are not
        /// the stored account objects themselves.
        /// </summary>
        private ObservableCollection<AccountViewModel> _accounts;
        /// <summary>
        /// Resolved in Initialize and null before that, so DoRemove depends on Initialize having
        /// run.
        /// </summary>
        private IMessenger _messenger;

        public AppDataViewModel AppData
        {
            get
            {
                return _appData;
            }
            set
            {
                Set(() => AppData, ref _appData, value);
            }
        }

        public ObservableCollection<AccountViewModel> Accounts
        {
            get
            {
                return _accounts;
            }
            set
            {
                Set(() => Accounts, ref _accounts, value);
            }
        }

        protected override void Initialize()
        {
            base.Initialize();
            AppData = CoreGlobal.AppData.ToViewModel();
            // Must exist before the ReloadAccounts call at the end, because ReloadAccounts clears
            // this collection instead of creating one.
            Accounts = new ObservableCollection<AccountViewModel>();
            var ioc = PDRuntimeContext.Current.IoC;
            _messenger = ioc.Resolve<IMessenger>();
            InitializeCommands();
            // All three account messages trigger the same full rebuild, invoked through the
            // Dispatcher so the bound collection is changed on the dispatcher's thread whichever
            // thread publishes.
            _messenger.Subscribe<UIMsg.OnAccountAddedMessage>(this, msg => Dispatcher.Invoke(new Action(ReloadAccounts)));
            _messenger.Subscribe<UIMsg.OnAccountChangedMessage>(this, msg => Dispatcher.Invoke(new Action(ReloadAccounts)));
            _messenger.Subscribe<UIMsg.OnAccountRemovedMessage>(this, msg => Dispatcher.Invoke(new Action(ReloadAccounts)));
            _messenger.Subscribe<UIMsg.WorkspaceOpenedMessage>(this, OnWorkspaceOpened);
            ReloadAccounts();
        }

        /// <summary>
        /// A newly opened workspace brings its own app data and accounts, so the snapshot is
        /// replaced first and then the list is rebuilt.
        /// </summary>
        private void OnWorkspaceOpened(UIMsg.WorkspaceOpenedMessage obj)
        {
            AppData = CoreGlobal.AppData.ToViewModel();
            ReloadAccounts();
        }

        /// <summary>
        /// Names under which InitializeCommands registers the handlers; add takes a provider key
        /// string, remove and edit take the row's AccountViewModel.
        /// </summary>
        public const string CommandAccountAdd = "account.add";
        public const string CommandAccountRemove = "account.remove";
        public const string CommandAccountEdit = "account.edit";

        private void InitializeCommands()
        {
            this.AddCommand<string>(CommandAccountAdd, AddAccount);
            this.AddCommand<AccountViewModel>(CommandAccountRemove, DoRemove);
            this.AddCommand<AccountViewModel>(CommandAccountEdit, DoEdit);
        }

        /// <summary>
        /// The row holds only a view-model copy, so the stored account is looked up by Id; First
        /// throws InvalidOperationException if no account has that Id. The type checks run in
        /// order, the first match opens its dialog prefilled with that account and returns, and an
        /// account of none of these types opens nothing.
        /// </summary>
        private void DoEdit(AccountViewModel e)
        {
            var account = CoreGlobal.Workspace.Accounts.First(a => a.Id == e.Id);
            var dropboxAccount = account as DropboxAccount;
            if (dropboxAccount != null)
            {
                AddDropbox(dropboxAccount);
                return;
            }
            var ediaAccount = account as EasyDitaAccount;
            if (ediaAccount != null)
            {
                AddEasyDITA(ediaAccount);
                return;
            }
            var confluenceAccount = account as ConfluenceAccount;
            if (confluenceAccount != null)
            {
                AddConfluence(confluenceAccount);
                return;
            }
            var shackAccount = account as ImageShackAccount;
            if (shackAccount != null)
            {
                AddImageShack(shackAccount);
                return;
            }
            var emailAccount = account as EmailAccount;
            if (emailAccount != null)
            {
                AddEmail(emailAccount);
                return;
            }
            var hpAccount = account as HowToAccount;
            if (hpAccount != null)
            {
                AddHowTo(hpAccount);
                return;
            }
            var wpAccount = account as WordPressAccount;
            if (wpAccount != null)
            {
                AddWordpress(wpAccount);
                return;
            }
            var spAccount = account as SharePointAccount;
            if (spAccount != null)
            {
                AddSharePoint(spAccount);
                return;
            }
        }

        /// <summary>
        /// Clearing before adding means removed accounts disappear and none appears twice; the
        /// order follows CoreGlobal.Workspace.Accounts.
        /// </summary>
        private void ReloadAccounts()
        {
            Accounts.Clear();
            foreach (var account in CoreGlobal.Workspace.Accounts)
            {
                Accounts.Add(account.ToViewModel());
            }
        }

        /// <summary>
        /// Nothing is removed here: on Yes only a request carrying the account Id is published, and
        /// the list changes when an account message later triggers ReloadAccounts. Any other answer
        /// leaves everything unchanged.
        /// </summary>
        private void DoRemove(AccountViewModel model)
        {
            PDMessageBox.Ask("ValteVik", "Do you want to remove \"{0}\" account?".With(model.Name),
                             result =>
                             {
                                 if (result == MessageBoxResult.Yes)
                                     _messenger.Publish(new UserActionMsg.WorkspaceRemoveAccountMessage(model.Id));
                             });
        }

        /// <summary>
        /// Each Add method blocks in ShowDialog until its window closes; a null account means
        /// create, a non-null one means edit.
        /// </summary>
        private void AddDropbox(DropboxAccount account = null)
        {
            new DropboxAccountWindow(account).ShowDialog();
        }

        private void AddEasyDITA(EasyDitaAccount account = null)
        {
            new EasyDitaAccountWindow(account).ShowDialog();
        }

        private void AddConfluence(ConfluenceAccount account = null)
        {
            new ConfluenceAccountWindow(account).ShowDialog();
        }

        private void AddImageShack(ImageShackAccount account = null)
        {
            new ImageShackAccountWindow(account).ShowDialog();
        }

        private void AddEmail(EmailAccount account = null)
        {
            new EmailAccountWindow(account).ShowDialog();
        }

        private void AddHowTo(HowToAccount account = null)
        {
            new HowToAccountWindow(account).ShowDialog();
        }

        private void AddWordpress(WordPressAccount account = null)
        {
            new WordpressAccountWindow(account).ShowDialog();
        }

        private void AddSharePoint(SharePointAccount account = null)
        {
            new SharePointAccountWindow(account).ShowDialog();
        }

        /// <summary>
        /// Keys match exactly and case-sensitively, so "easyDITA" opens the EasyDita dialog in
        /// create mode, while "easydita" or null matches no case and does nothing.
        /// </summary>
        void AddAccount(string account)
        {
            switch (account)
            {
                case "dropbox":
                    AddDropbox(null);
                    break;
                case "easyDITA":
                    AddEasyDITA(null);
                    break;
                case "confluence":
                    AddConfluence();
                    break;
                case "imageshack":
                    AddImageShack(null);
                    break;
                case "email":
                    AddEmail(null);
                    break;
                case "howto":
                    AddHowTo(null);
                    break;
                case "wordpress":
                    AddWordpress(null);
                    break;
                case "sharepoint":
                    AddSharePoint(null);
                    break;
            }
        }

        /// <summary>
        /// Designer data: fixed workspaces plus one sample account per supported type, converted
        /// with ToViewModel as in ReloadAccounts; no messenger or commands are set up.
        /// </summary>
        protected override void InitializeDesignTime()
        {
            AppData = new AppDataViewModel()
            {
                CurrentWorkspace = new WorkspaceViewModel("Workspace 1", DateTime.Now, @"c:\folder1\file1.name") { RootDir = @"c:\folder1" },
                Workspaces =
                {
                    new WorkspaceViewModel("Workspace 2", DateTime.Now, @"c:\folder2\file2.name") {RootDir = @"c:\folder2"},
                    new WorkspaceViewModel("Workspace 3", DateTime.Now, @"c:\folder3\file3.name") {RootDir = @"c:\folder3"}
                }
            };
            var accounts = new ServiceAccount[]
                           {
                               new DropboxAccount(Guid.NewGuid(), "Dropbox", null, "Public/"),
                               new EasyDitaAccount(Guid.NewGuid(), "EasyDita", "demouser", "password", "http://easydita.com"),
                               new ConfluenceAccount(Guid.NewGuid(), "Confluence", "demouser", "password", "http://confluence.com"),
                               new EmailAccount(Guid.NewGuid(), "Email", string.Empty, "Subject text", "Body text"),
                               new ImageShackAccount(Guid.NewGuid(), "ImageShack", 0, null, "fake@email.com", "userName", false),
                               new HowToAccount(Guid.NewGuid(), "Professional-How-To Site", "goduser", "123456"),
                               new WordPressAccount(Guid.NewGuid(), "Wordpress Site", "admin@docsite.example", "password", "http://wordpress.docsite.example"),
                               new SharePointAccount(Guid.NewGuid(), "SharePoint", "admin@docsite.example", "password", "http://sharepoint.docsite.example"),
                           };
            Accounts = new ObservableCollection<AccountViewModel>(accounts.Select(a => a.ToViewModel()));
        }
    }
}
