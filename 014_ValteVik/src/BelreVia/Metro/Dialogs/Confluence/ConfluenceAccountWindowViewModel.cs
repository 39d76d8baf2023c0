/*
 * View model for the dialog that adds or edits a Confluence account. Initialize fills the bound
 * Options from the given account, or from defaults when there is none, sets the title and button
 * caption, and registers the cancel and done commands. Done validates the form and applies it to
 * an account, either changing the existing one in place or creating one with a new Guid. It then
 * tests the connection through the provider factory. If the test fails the change is undone; if it
 * succeeds, an add or changed message is published and the window closes.
 */
using System;
using System.Windows;
using GalaSoft.MvvmLight.Messaging;
using SOLVARIO.Common;
using SOLVARIO.Common.Data;
using SOLVARIO.Core.UI;
using SOLVARIO.Outputs.Remote.Confluence;
using BelreVia.Metro.Models;
using Se7enRedLines.UI.MVVM;
using UserActionMsg = BelreVia.Metro.UserActionMsg;

namespace BelreVia.Metro.Dialogs.Confluence
{
    public class ConfluenceAccountWindowViewModel : WindowViewModel
    {
        /// <summary>
        /// Resolved in Initialize and used only once the connection test succeeds.
        /// </summary>
        private IMessenger _messenger;

        private Models.AccountOptionsModel.Confluence _options;
        private string _title;
        private string _saveCaption;
        /// <summary>
        /// Null means add mode. After a successful add it holds the newly created account.
        /// </summary>
        private ConfluenceAccount _account;

        /// <summary>
        /// Keys used with AddCommand to register the two button actions.
        /// </summary>
        public const string CommandCancel = "cancel";
        public const string CommandDone = "done";

        public ConfluenceAccountWindowViewModel()
        {
        }

        public ConfluenceAccountWindowViewModel(ConfluenceAccount account)
        {
            this._account = account;
        }

        public Models.AccountOptionsModel.Confluence Options
        {
            get { return _options; }
            set { Set("Options", ref _options, value); }
        }

        public string Title
        {
            get { return _title; }
            set { Set("Title", ref _title, value); }
        }

        public string SaveCaption
        {
            get { return _saveCaption; }
            set { Set("SaveCaption", ref _saveCaption, value); }
        }

        protected override void Initialize()
        {
            base.Initialize();

            // In edit mode Password is not copied into Options. Because AddAccount rejects an
            // empty password, the user must type it again before any change is saved.
            if (this._account != null)
            {
                Options = new Models.AccountOptionsModel.Confluence
                {
                    Name = this._account.Name,
                    Login = this._account.Login,
                    HostName = this._account.Endpoint
                };

                Title = "Change Confluence account";
                SaveCaption = "Change";
            }
            else
            {
                Options = new Models.AccountOptionsModel.Confluence
                {
                    Name = "Confluence"
                };

                Title = "Add a Confluence account";
                SaveCaption = "Add account";
            }

            // Resolved before the commands are registered, so it is set by the time Done can run.
            _messenger = PDRuntimeContext.Current.IoC.Resolve<IMessenger>();

            AddCommand(CommandCancel, () => { Window.Close(); });
            AddCommand(CommandDone, () => { AddAccount(Options); });
        }

        private void AddAccount(Models.AccountOptionsModel.Confluence options)
        {
            // All four fields must be non-empty. Whitespace-only values pass this check.
            if (String.IsNullOrEmpty(options.Login) ||
                String.IsNullOrEmpty(options.Password) ||
                String.IsNullOrEmpty(options.HostName) ||
                String.IsNullOrEmpty(options.Name))
            {
                PDMessageBox.Error("Need to fill in all fields", "Please fill in all the fields.");
                return;
            }

            try
            {
                // The constructor is used only as a validity check. It throws for relative or
                // malformed strings, for example a bare host name with no scheme, and the user is
                // asked to enter a proper URL.
                new Uri(options.HostName);
            }
            catch (Exception)
            {
                PDMessageBox.Error("Invalid Host Name", "Host name should be valid URL (please see example).");
                return;
            }

            bool isNew = false;
            // The previous values are kept so that any failure path can hand them to
            // RestoreAccount.
            string oldName = null, oldLogin = null, oldPassword = null, oldEndpoint = null;

            // An existing account is changed in place before the connection test, and a failed test
            // puts its previous values back.
            if (this._account != null)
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
                // The account is created before the connection test because the provider factory
                // needs an account to build a provider.
                this._account = new ConfluenceAccount(Guid.NewGuid(), options.Name, options.Login, options.Password, options.HostName);
                isNew = true;
            }

            try
            {
                // TryConnect returning false is handled the same way as a thrown exception: an
                // error is shown and the account is rolled back.
                if (!PDRuntimeContext.Current.IoC.Resolve<IConfluenceProviderFactory>().GetProvider(this._account).TryConnect())
                {
                    PDMessageBox.Error("ValteVik", "Unable to connect to Confluence. Please check credentials and server url.");

                    // Resetting a new account to null keeps add mode, so the next Done creates a
                    // fresh account with a new Guid.
                    if (isNew)
                        this._account = null;
                    else
                        RestoreAccount(oldName, oldLogin, oldPassword, oldEndpoint);

                    return;
                }
            }
            catch (AggregateException aggEx)
            {
                // Only the first inner exception is examined. A ConfluenceException has its
                // message shown without logging, while any other exception is logged first.
                var e = aggEx.InnerException;
                if (e is ConfluenceException)
                {
                    PDMessageBox.Error("ValteVik", e.Message);
                }
                else
                {
                    PDLog.Error(e);
                    PDMessageBox.Error("ValteVik", e.Message);
                }

                if (isNew)
                    this._account = null;
                else
                    RestoreAccount(oldName, oldLogin, oldPassword, oldEndpoint);

                return;
            }
            catch(Exception e)
            {
                // Exceptions that are not aggregated are logged and replaced by a generic message.
                // The message does not show e.Message.
                PDLog.Error(e);
                PDMessageBox.Error("ValteVik", "Unable to connect to Confluence. Unknown exception. Please check credentials and server url.");

                if (isNew)
                    this._account = null;
                else
                    RestoreAccount(oldName, oldLogin, oldPassword, oldEndpoint);

                return;
            }

            // Add mode publishes the whole account object. Edit mode publishes only the Id,
            // because the existing account was already changed in place.
            if (isNew)
            {
                this._messenger.Publish(new UserActionMsg.WorkspaceAddAccountMessage(_account));
            }
            else
            {
                this._messenger.Publish(new UserActionMsg.WorkspaceAccountChangedMessage(_account.Id));
            }

            Window.Close();
        }

        /// <summary>
        /// Writes the saved values back onto the edited account, undoing the in-place change made
        /// before the connection test.
        /// </summary>
        private void RestoreAccount(string name, string login, string password, string endpoint)
        {
            _account.Name = name;
            _account.Login = login;
            _account.Password = password;
            _account.Endpoint = endpoint;
        }

        /// <summary>
        /// Sample values that populate the form in the designer only.
        /// </summary>
        protected override void InitializeDesignTime()
        {
            Title = "Add a Confluence account";
            Options = new Models.AccountOptionsModel.Confluence
            {
                Name = "Confluence name",
                HostName = "hostname",
                Login = "mylogin@site.com",
                Password = "passw0rd"
            };
            SaveCaption = "Add account";
        }
    }
}
