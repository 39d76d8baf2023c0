/*
 * Backs the SharePoint account dialog. Initialize fills the form from the account passed in, or
 * with defaults for a new one, and registers the cancel and done commands. Done runs AddAccount,
 * which needs all four fields filled and an endpoint that parses as an absolute URI. It then
 * writes the values into the account and tries to authenticate against SharePoint. Only if that
 * succeeds does it publish an add or changed message through the messenger and close the window.
 * If it fails, a new account is dropped or an edited one is rolled back, so the user can try
 * again.
 */
#region

using System;
using System.Threading;
using GalaSoft.MvvmLight.Messaging;
using BelreVia.Metro.Models;
using SOLVARIO.Core.UI;
using Se7enRedLines.UI.MVVM;
using SOLVARIO.Common;
using SOLVARIO.Common.Data;
using SOLVARIO.Outputs.Remote.SharePoint;

#endregion

namespace BelreVia.Metro.Dialogs.SharePoint
{
    public class SharePointAccountWindowViewModel : WindowViewModel
    {
        #region commands

        public const string CommandCancel = "cancel";
        public const string CommandDone = "done";

        #endregion
        #region fields
        private IMessenger _messenger;
        private AccountOptionsModel.SharePoint _options;
        private string _saveCaption;
        private string _title;
        /// <summary>
        /// Exposed to the view: false while editing an existing account and true when adding one.
        /// </summary>
        private bool _hostNameEditable;
        /// <summary>
        /// Null in add mode until AddAccount builds a new account; in edit mode it is the caller's
        /// instance, which AddAccount changes in place.
        /// </summary>
        private SOLVARIO.Common.Data.SharePointAccount _account;
        #endregion fields

        #region ctor
        public SharePointAccountWindowViewModel() { }
        public SharePointAccountWindowViewModel(SharePointAccount account)
        {
            _account = account;
        }
        #endregion ctor

        #region properties

        public AccountOptionsModel.SharePoint Options
        {
            get { return _options; }
            set { Set(() => Options, ref _options, value); }
        }
        public string SaveCaption
        {
            get { return _saveCaption; }
            set { Set(() => SaveCaption, ref _saveCaption, value); }
        }
        public string Title
        {
            get { return _title; }
            set { Set(() => Title, ref _title, value); }
        }

        public bool HostNameEditable
        {
            get { return _hostNameEditable; }
            set { Set(() => HostNameEditable, ref _hostNameEditable, value); }
        }
        #endregion

        #region methods

        protected override void Initialize()
        {
            base.Initialize();

            if (_account != null)
            {
                // The password is not copied into the form, so editing an account means typing the
                // password again, because AddAccount rejects an empty one.
                Options = new AccountOptionsModel.SharePoint()
                {
                    Name = _account.Name,
                    Login = _account.Login,
                    Endpoint = _account.Endpoint,
                };

                Title = "Change the SharePoint account";
                SaveCaption = "Change";
                HostNameEditable = false;
            }
            else
            {
                Title = "Add a SharePoint account";
                // A new account starts with only a default name; the other fields stay null and
                // must be filled before Done gets past validation.
                Options = new AccountOptionsModel.SharePoint()
                {
                    Name = "SharePoint"
                };
                SaveCaption = "Add account";
                HostNameEditable = true;
            }

            // AddAccount announces the saved account to the rest of the application through this
            // messenger.
            _messenger = PDRuntimeContext.Current.IoC.Resolve<IMessenger>();

            // 
            // CANCEL
            // 
            AddCommand(CommandCancel, () => Window.Close());

            // 
            // DONE
            // 
            AddCommand(CommandDone, () =>
            {
                // Options is read when the command runs, so it sends whatever the bound form holds
                // at that moment.
                AddAccount(Options);
            });
        }

        private void AddAccount(AccountOptionsModel.SharePoint options)
        {
            // IsNullOrEmpty lets whitespace through, so a field holding a single space passes this
            // check.
            if (String.IsNullOrEmpty(options.Login) ||
                String.IsNullOrEmpty(options.Password) ||
                String.IsNullOrEmpty(options.Endpoint) ||
                String.IsNullOrEmpty(options.Name))
            {
                PDMessageBox.Error("Need to fill in all fields",
                    "Please fill in all the fields.");
                return;
            }

            try
            {
                new Uri(options.Endpoint);
            }
            catch (Exception)
            {
                PDMessageBox.Error("ValteVik - Invalid Host Name",
                    "Host name should be valid URL (please see example).");
                return;
            }

            // needToPublish is true only in add mode; it picks both the cleanup on failure and the
            // message sent on success.
            var needToPublish = false;
            string oldName = null, oldLogin = null, oldPassword = null, oldEndpoint = null;
            // Edits are applied to the existing account before authentication, and the previous
            // values are put back if authentication then fails.
            if (_account != null)
            {
                oldName = _account.Name;
                oldLogin = _account.Login;
                oldPassword = _account.Password;
                oldEndpoint = _account.Endpoint;
                _account.Name = options.Name;
                _account.Login = options.Login;
                _account.Password = options.Password;
                _account.Endpoint = options.Endpoint;
            }
            else
            {
                // Each new account gets a fresh Guid; if authentication fails it is discarded, so
                // a retry builds another one with a new id.
                _account = new SOLVARIO.Common.Data.SharePointAccount(Guid.NewGuid(), 
                    options.Name,
                    options.Login, 
                    options.Password, 
                    options.Endpoint);
                needToPublish = true;
            }

            try
            {
                // make a connection to see if credentials are valid
                var provider = PDRuntimeContext.Current.IoC.Resolve<ISharePointProviderFactory>().GetProvider(_account);

                // Reading .Result blocks the UI thread until authentication finishes; a faulted
                // task throws an AggregateException, which the catch below treats like a false
                // result but also logs.
                if (!provider.TryAuthenticateAsync(CancellationToken.None).Result)
                {
                    PDMessageBox.Error("ValteVik",
                        "Unable to connect to SharePoint. Please check credentials and server url.");
                    if (needToPublish)
                        _account = null;
                    else
                        RestoreAccount(oldName, oldLogin, oldPassword, oldEndpoint);
                    return;
                }
            }
            catch (Exception e)
            {
                // The log also covers failures from resolving the factory or creating the
                // provider, not only from authenticating.
                PDLog.Error(e);
                PDMessageBox.Error("ValteVik",
                    "Unable to connect to SharePoint. Please check credentials and host name.");
                if (needToPublish)
                    _account = null;
                else
                    RestoreAccount(oldName, oldLogin, oldPassword, oldEndpoint);
                return;
            }

            // Add mode sends the whole new account; edit mode sends only its Id, since the
            // instance passed in already holds the new values.
            if (needToPublish)
                _messenger.Publish(new UserActionMsg.WorkspaceAddAccountMessage(_account));
            else
                _messenger.Publish(new UserActionMsg.WorkspaceAccountChangedMessage(_account.Id));

            // The window closes only on this success path; every failure above returns with the
            // dialog still open.
            Window.Close();
        }

        /// <summary>
        /// Puts back the values saved in AddAccount; it is called only in edit mode, where _account
        /// is the caller's non-null instance.
        /// </summary>
        private void RestoreAccount(string name, string login, string password, string endpoint)
        {
            _account.Name = name;
            _account.Login = login;
            _account.Password = password;
            _account.Endpoint = endpoint;
        }

        /// <summary>
        /// Sample values for the designer; no account, messenger or commands are set up here.
        /// </summary>
        protected override void InitializeDesignTime()
        {
            Title = "Add a SharePoint account";
            Options = new AccountOptionsModel.SharePoint()
            {
                Name = "SharePoint name",
                Endpoint = "hostname",
                Login = "mylogin@site.com",
                Password = "passw0rd"
            };
            SaveCaption = "Add account";
        }
        #endregion

    }
}
