/*
 * Drives the dialog that adds or edits a remote account. Initialize fills the bound options, title
 * and button caption from the account passed to the constructor, or from defaults when none was
 * given, and registers the cancel and done commands. The done command validates the fields, writes
 * them into an account object and tests a connection through a provider resolved from the IoC
 * container. Only when that test succeeds does it publish an add or change message and close the
 * window; on failure the account goes back to its prior state.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using GalaSoft.MvvmLight.Messaging;
using SOLVARIO.Common;
using SOLVARIO.Common.Data;
using BelreVia.Metro.Models;
using Se7enRedLines.UI.MVVM;
using static BelreVia.Metro.UserActionMsg;
using SOLVARIO.Core.UI;
using SOLVARIO.Outputs.Remote;
using SOLVARIO.Outputs.Remote.EasyDita;

namespace BelreVia.Metro.Dialogs.EasyDita
{
    public class EasyDitaAccountWindowViewModel : WindowViewModel {
        #region Commands
        public const string CommandCancel = "cancel";
        public const string CommandDone = "done";

        #endregion

        #region Private properties

        private IMessenger _messenger;
        /// <summary>
        /// Null means add mode until a successful Done creates one; otherwise it is the caller's
        /// account object, which AddAccount edits in place.
        /// </summary>
        private SOLVARIO.Common.Data.EasyDitaAccount _account;

        private Metro.Models.AccountOptionsModel.EasyDita _options;

        private string _saveCaption;
        private string _title;
        #endregion

        #region Constructor
        public EasyDitaAccountWindowViewModel() {}

        public EasyDitaAccountWindowViewModel(SOLVARIO.Common.Data.EasyDitaAccount account)
        {
            _account = account;
        }
        #endregion

        #region Public properties
        public Metro.Models.AccountOptionsModel.EasyDita Options
        {
            get { return _options; }
            set { Set("Options", ref _options, value); }
        }

        public string SaveCaption {
            get { return _saveCaption; }
            set { Set("SaveCaption", ref _saveCaption, value); }
        }

        public string Title {
            get { return _title; }
            set { Set("Title", ref _title, value); }
        }
        #endregion

        #region Private methods
        protected override void Initialize()
        {
            base.Initialize();

            // Password is not copied into Options, so editing an existing account needs the
            // password typed again, because AddAccount rejects an empty one.
            if (_account != null)
            {
                Options = new Metro.Models.AccountOptionsModel.EasyDita
                {
                    Name = _account.Name,
                    Login = _account.Login,
                    HostName = _account.Endpoint
                };

                Title = "Change the EasyDita account";
                SaveCaption = "Change";
            }
            else
            {
                Title = "Add an EasyDita account";
                Options = new Metro.Models.AccountOptionsModel.EasyDita() {Name = "EasyDita"};

                SaveCaption = "Add account";
            }

            // The messenger is resolved here rather than in the constructor, and AddAccount
            // publishes through it, so Done works only after Initialize has run.
            _messenger = PDRuntimeContext.Current.IoC.Resolve<IMessenger>();
            
            AddCommand(CommandCancel, () => Window.Close());
            // Options is read when the command fires, so it sends whatever the bound model holds
            // at that moment.
            AddCommand(CommandDone, () => AddAccount(Options));
        }

        private void AddAccount(Metro.Models.AccountOptionsModel.EasyDita options)
        {

            // All four fields are required; null or empty counts as missing, but a whitespace-only
            // value passes this check.
            if (string.IsNullOrEmpty(options.Login) ||
                string.IsNullOrEmpty(options.Password) ||
                string.IsNullOrEmpty(options.HostName) || 
                string.IsNullOrEmpty(options.Name))
            {
                PDMessageBox.Error("Need to fill in all fields", "Please fill in all the fields.");
                return;
            }

            try
            {
                // The Uri is built only for its exception: a bare host name without a scheme is
                // not an absolute URI and throws, so the user must include the scheme.
                var u = new Uri(options.HostName);
            }
            catch (Exception)
            {
                PDMessageBox.Error("ValteVik - Invalid Host Name", "Host name should be valid URL (please see example).");
                return;
            }

            var newAccount = false;
            string oldName = null, oldLogin = null, oldPassword = null, oldEndpoint = null;
            // An existing account is overwritten before the connection test; its previous values
            // are kept so that a failed test can put them back.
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
                _account = new SOLVARIO.Common.Data.EasyDitaAccount(Guid.NewGuid(), options.Name, options.Login,
                                                              options.Password, options.HostName);
                newAccount = true;
            }
            
            // Result blocks until the connection test finishes; an exception thrown inside the
            // task surfaces here wrapped and reaches the catch below, which rolls back exactly as
            // a false result does.
            try
            {
                // Attemp to connect.
                if (!PDRuntimeContext.Current.IoC.Resolve<IEasyDitaProviderFactory>().GetProvider(_account).TryConnectAsync(CancellationToken.None).Result)
                {
                    PDMessageBox.Error("ValteVik", "Unable to connect to EasyDITA. Please check credentials and server url.");
                    // A new account is dropped, so the next attempt creates a fresh one with a new
                    // Guid; an edited account gets its four saved values back, leaving the
                    // caller's object as it was.
                    if (newAccount) _account = null;
                    else { _account.Name = oldName; _account.Login = oldLogin; _account.Password = oldPassword; _account.Endpoint = oldEndpoint; }
                    return;
                } 
            }
            catch (Exception)
            {
                PDMessageBox.Error("ValteVik", "Unable to connect to EasyDITA. Please check credentials and host name.");
                if (newAccount) _account = null;
                else { _account.Name = oldName; _account.Login = oldLogin; _account.Password = oldPassword; _account.Endpoint = oldEndpoint; }
                return;
            }

            // A new account is announced with the whole object, while an edit is announced only by
            // its Id.
            if (newAccount)
                _messenger.Publish(new WorkspaceAddAccountMessage(_account));
            else
                _messenger.Publish(new WorkspaceAccountChangedMessage(_account.Id));

            Window.Close();
        }

        /// <summary>
        /// Fills sample values shown in the designer; no commands or messenger are set up here.
        /// </summary>
        protected override void InitializeDesignTime()
        {

            Title = "Add an EasyDita account";

            Options = new Metro.Models.AccountOptionsModel.EasyDita()
                {
                    Name = "EasyDita name",
                    HostName = "hostname",
                    Login = "mylogin@site.example",
                    Password = "passw0rd"
                };

            SaveCaption = "Add account";
        }
        #endregion
    }
}
