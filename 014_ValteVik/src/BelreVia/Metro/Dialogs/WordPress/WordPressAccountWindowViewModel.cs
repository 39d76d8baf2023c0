/*
 * Backs the WordPress account dialog. Initialize fills the form from the given account, or with a
 * default name, and registers the cancel and done commands. Done runs AddAccount, which requires
 * all four fields and a host name that parses as an absolute URI. It copies the values into the
 * account, with the form's HostName stored as its Endpoint, and tests the connection with
 * TryConnect. A passing test publishes an add or changed message and closes the window. A failing
 * one discards the new account or restores the edited one.
 */
#region

using System;
using GalaSoft.MvvmLight.Messaging;
using BelreVia.Metro.Models;
using SOLVARIO.Common;
using SOLVARIO.Common.Data;
using SOLVARIO.Core.UI;
using SOLVARIO.Outputs.Remote.Wordpress;
using Se7enRedLines.UI.MVVM;

#endregion

namespace BelreVia.Metro.Dialogs.WordPress
{
    public class WordPressAccountWindowViewModel : WindowViewModel
    {
        #region commands

        public const string CommandCancel = "cancel";
        public const string CommandDone = "done";
        #endregion
        #region fields
        private IMessenger _messenger;
        private AccountOptionsModel.WordPress _options;
        private string _title;
        private string _saveCaption;
        /// <summary>
        /// Null in add mode until AddAccount creates one; in edit mode it is the instance the
        /// caller passed, which AddAccount edits directly.
        /// </summary>
        private SOLVARIO.Common.Data.WordPressAccount _account;
        #endregion fields

        #region ctor
        public WordPressAccountWindowViewModel() { }
        public WordPressAccountWindowViewModel(WordPressAccount account)
        {
            _account = account;
        }
        #endregion ctor

        #region properties

        public AccountOptionsModel.WordPress Options
        {
            get { return _options; }
            set { Set(() => Options, ref _options, value); }
        }
        public string Title
        {
            get { return _title; }
            set { Set(() => Title, ref _title, value); }
        }
        public string SaveCaption
        {
            get { return _saveCaption; }
            set { Set(() => SaveCaption, ref _saveCaption, value); }
        }

        #endregion

        #region methods

        protected override void Initialize()
        {
            base.Initialize();

            if (_account != null)
            {
                // The password is left blank, so changing an account means typing it again before
                // Done succeeds.
                Options = new AccountOptionsModel.WordPress()
                {
                    Name = _account.Name,
                    Login = _account.Login,
                    HostName = _account.Endpoint
                };

                Title = "Change WordPress account";
                SaveCaption = "Change";
            }
            else
            {
                Options = new AccountOptionsModel.WordPress()
                {
                    Name = "WordPress"
                };
                Title = "Add a WordPress account";
                SaveCaption = "Add account";
            }

			// AddAccount publishes its result through this messenger.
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
			    AddAccount(Options);
			});

        }

        private void AddAccount(AccountOptionsModel.WordPress options)
        {
            // IsNullOrEmpty accepts values made only of whitespace, so only truly empty fields are
            // caught here.
            if (string.IsNullOrEmpty(options.Login) ||
                string.IsNullOrEmpty(options.Password) ||
                string.IsNullOrEmpty(options.HostName) ||
                string.IsNullOrEmpty(options.Name))
            {
                PDMessageBox.Error("Need to fill in all fields",
                    "Please fill in all the fields.");
                return;
            }

            try
            {
                // Throws for anything that isn't an absolute URI, so a host name without a scheme,
                // such as example.com, is rejected.
                new Uri(options.HostName);
            }
            catch (Exception)
            {
                PDMessageBox.Error("Invalid Host Name",
                    "Host name should be valid URL (please see example).");
                return;
            }

            // True only when a new account was created; it selects both the cleanup on failure and
            // the message published on success.
            var needToPublish = false;

            // An edited account is changed in place before the connection test, so a failed test
            // puts its previous values back and nothing is published.
            string oldName = null, oldLogin = null, oldPassword = null, oldEndpoint = null;
            if (_account != null)
            {
                oldName = _account.Name;
                oldLogin = _account.Login;
                oldPassword = _account.Password;
                oldEndpoint = _account.Endpoint;
                _account.Name = options.Name;
                _account.Login = options.Login;
                _account.Password = options.Password;
                _account.Endpoint = options.HostName;
            }
            else
            {
                // A fresh Guid for each attempt, because a failed test drops this account and the
                // next try creates another.
                _account = new SOLVARIO.Common.Data.WordPressAccount(Guid.NewGuid(),
                    options.Name,
                    options.Login,
                    options.Password,
                    options.HostName);
                needToPublish = true;
            }

            try
            {
                // make a connection to see if credentials are valid
                var provider = PDRuntimeContext.Current.IoC.Resolve<IWordPressProviderFactory>().GetProvider(_account);

                // TryConnect is synchronous, so the UI thread waits for the attempt; a false
                // result and a thrown exception get the same message and cleanup.
                if (!provider.TryConnect())
                {
                    PDMessageBox.Error("ValteVik",
                        "Unable to connect to WordPress. Please check credentials and server url.");
                    if (needToPublish)
                        _account = null;
                    else
                        RestoreAccount(oldName, oldLogin, oldPassword, oldEndpoint);
                    return;
                }
            }
            catch (Exception)
            {
                PDMessageBox.Error("ValteVik",
                    "Unable to connect to WordPress. Please check credentials and server url.");
                if (needToPublish)
                    _account = null;
                else
                    RestoreAccount(oldName, oldLogin, oldPassword, oldEndpoint);
                return;
            }

            // A new account is published whole; an edited one is announced by Id only, since the
            // caller's instance already carries the new values.
            if (needToPublish)
                _messenger.Publish(new UserActionMsg.WorkspaceAddAccountMessage(_account));
            else
                _messenger.Publish(new UserActionMsg.WorkspaceAccountChangedMessage(_account.Id));
            
            // Reached only after a successful test; every failure path leaves the dialog open for
            // correction.
            Window.Close();
        }

        /// <summary>
        /// Undoes the in-place edit with the values saved before the test; used only in edit mode,
        /// where _account is non-null.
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
            Title = "Add a WordPress account";
            Options = new AccountOptionsModel.WordPress()
            {
                Name = "WordPress name",
                HostName = "hostname",
                Login = "mylogin@site.com",
                Password = "passw0rd"
            };
            SaveCaption = "Add account";
        }
        #endregion

    }
}
