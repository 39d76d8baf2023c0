/*
 * View model for a three-step Dropbox dialog: connect starts an OAuth sign-in, complete exchanges
 * the token for an account, and add applies the name and root folder, then publishes the result.
 * The Complete1 to Complete3 flags and the enabled state of the three commands show which step the
 * user has reached. Each step moves both forward together. Opening the dialog with an existing
 * account jumps straight to the final step. Running connect again from there removes that account
 * and switches the dialog to add mode.
 */
using System;
using System.Windows;
using MessageBoxButton = System.Windows.MessageBoxButton;
using GalaSoft.MvvmLight.Messaging;
using SOLVARIO.Common;
using SOLVARIO.Common.Data;
using SOLVARIO.Core.UI;
using SOLVARIO.Outputs.Remote.Dropbox;
using SOLVARIO.Outputs.Remote.Dropbox.DropboxAPI;
using Se7enRedLines.UI.MVVM;
using UserActionMsg = BelreVia.Metro.UserActionMsg;

namespace BelreVia.Metro.Dialogs.Dropbox
{
    public class DropboxAccountWindowViewModel : WindowViewModel
    {
        private string _title;

        private string _name;
        private string _rootPath;
        /// <summary>
        /// Backs Complete1.
        /// </summary>
        private bool _compelte1;
        private bool _complete2;
        private bool _complete3;
        private string _saveCaption;

        public const string CommandDropboxConnect = "connect";
        public const string CommandDropboxComplete = "complete";
        public const string CommandAdd = "add";

        private IMessenger _messenger;
        /// <summary>
        /// Set by the connect step. DoDropboxComplete refuses to run while it is null.
        /// </summary>
        private OAuthToken _oauthToken;
        private DropboxAccount _account;
        /// <summary>
        /// Decides whether DoAdd publishes an add message or a changed message. Connecting again
        /// sets it to true even when the dialog was opened in edit mode.
        /// </summary>
        private bool _isNewAccount;

        public DropboxAccountWindowViewModel()
        {
        }

        public DropboxAccountWindowViewModel(DropboxAccount account)
        {
            _account = account;
        }

        public string Title
        {
            get { return _title; }
            set { Set("Title", ref _title, value); }
        }

        public string Name
        {
            get { return _name;}
            set { Set("Name", ref _name, value); }
        }

        public string RootPath
        {
            get { return _rootPath; }
            set { Set("RootPath", ref _rootPath, value); }
        }

        public bool Complete1
        {
            get { return _compelte1; }
            set { Set("Complete1", ref _compelte1, value); }
        }

        public bool Complete2
        {
            get { return _complete2; }
            set { Set("Complete2", ref _complete2, value); }
        }

        public bool Complete3
        {
            get { return _complete3; }
            set { Set("Complete3", ref _complete3, value); }
        }

        public string SaveCaption
        {
            get { return _saveCaption; }
            set { Set("SaveCaption", ref _saveCaption, value); }
        }
       
        protected override void Initialize()
        {
            base.Initialize();

            var prc = PDRuntimeContext.Current;
            _messenger = prc.IoC.Resolve<IMessenger>();

            AddCommand(CommandDropboxConnect, DoDropboxConnect, true, true);
            AddCommand(CommandDropboxComplete, DoDropboxComplete, false, true);
            AddCommand(CommandAdd, DoAdd, false, true);

            // Edit mode: all three flags are set and only the add command is enabled, so the name
            // and root folder can be changed without signing in again.
            if (_account != null)
            {
                Name = _account.Name;
                RootPath = _account.RootUploadPath;
                Complete2 = Complete3 = true;
                Complete1 = true;

                this.ChangeCommandState(CommandDropboxConnect, false, null);
                this.ChangeCommandState(CommandDropboxComplete, false, null);
                this.ChangeCommandState(CommandAdd, true, null);

                Title = "Change the Dropbox account";
                SaveCaption = "Change";
            }
            else
            {
                Title = "Add a Dropbox account";
                Name = "Dropbox";
                RootPath = "Public/";
                this._isNewAccount = true;
                SaveCaption = "Add account";
            }
        }

        #region Command functions
        private void DoDropboxConnect()
        {
            try
            {
                // The existing account is removed through the messenger before the new sign-in
                // begins. The old account is not kept once connect is run.
                if (_account != null)
                    this._messenger.Publish(new UserActionMsg.WorkspaceRemoveAccountMessage(_account.Id));

                _oauthToken = DropboxAPIV1.OpenOAuth();
                // Clearing the account makes DoAdd refuse to run until the complete step supplies
                // a new one.
                _account = null;
                _isNewAccount = true;

                // After connect, only the first step is marked done and only the complete command
                // is enabled.
                Complete1 = true;
                Complete2 = false;
                Complete3 = false;

                this.ChangeCommandState(CommandDropboxConnect, false, null);
                this.ChangeCommandState(CommandDropboxComplete, true, null);
                this.ChangeCommandState(CommandAdd, false, null);
            }
            catch (Exception e)
            {
                PDLog.Error(e);

                // This path uses MessageBox directly rather than PDMessageBox.
                MessageBox.Show("Unknown error occurred while adding dropbox account. Please check your internet connection", "Error", MessageBoxButton.OK);
            }
        }

        private void DoDropboxComplete()
        {
            if (_oauthToken == null)
            {
                PDMessageBox.Info("ValteVik", "You need to sign in to dropbox.com first.");
                return;
            }

            try
            {
                // Result blocks until the OAuth exchange finishes. Its failures arrive here
                // wrapped in an AggregateException and are handled by the catch below.
                _account = DropboxAPIV1.CompleteOAuthAsync(_oauthToken).Result;

                // All steps are marked done and only the add command stays enabled.
                Complete1 = true;
                Complete2 = true;
                Complete3 = true;

                this.ChangeCommandState(CommandDropboxConnect, false, null);
                this.ChangeCommandState(CommandDropboxComplete, false, null);
                this.ChangeCommandState(CommandAdd, true, null);
            }
            catch (Exception e)
            {
                PDLog.Error(e);

                PDMessageBox.Error("ValteVik", "Couldn't complete authentication. You need to sign in to dropbox.com first.");
            }
        }

        private void DoAdd()
        {
            // The account is checked first, then Name, then RootPath; the first one missing stops
            // the add with a prompt.
            if (_account == null)
            {
                PDMessageBox.Info("ValteVik", "You need to authenticate first");
                return;
            }

            if (String.IsNullOrEmpty(Name))
            {
                PDMessageBox.Info("ValteVik", "Please provide name.");
                return;
            }

            if (String.IsNullOrEmpty(RootPath))
            {
                PDMessageBox.Info("ValteVik", "Please provide root folder.");
                return;
            }

            // The form values are written onto the account only after every check has passed.
            _account.Name = Name;
            _account.RootUploadPath = RootPath;

            // For an existing account that was not reconnected, only the Id is published, because
            // its properties were already changed above.
            if (_isNewAccount)
                _messenger.Publish(new UserActionMsg.WorkspaceAddAccountMessage(_account));
            else
                _messenger.Publish(new UserActionMsg.WorkspaceAccountChangedMessage(_account.Id));

            Window.Close();
        }
        #endregion

        #region Protected methods
        protected override void InitializeDesignTime()
        {
            Title = "Add a Dropbox account";
            Name = "Dropbox";
            RootPath = "Public/";
            SaveCaption = "Add account";
        }
        #endregion
    }
}
