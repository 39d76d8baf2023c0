/*
 * Backs the window for adding or editing a single ImageShack account. Initialize resolves the
 * messenger, registers the "add" command and fills the fields either from the given account or
 * with defaults for a new one. DoAdd checks the name and credentials unless the account is
 * anonymous. It then either resets the account to anonymous values or authenticates through the
 * ImageShack API and copies the response. Finally it publishes a changed message for an existing
 * account or an add message for a new one. The window closes only when all of this succeeds, and
 * any exception is logged and reported while the window stays open.
 */
using System;
using GalaSoft.MvvmLight.Messaging;
using SOLVARIO.Common;
using SOLVARIO.Common.Data;
using SOLVARIO.Core;
using SOLVARIO.Core.UI;
using SOLVARIO.Outputs.Remote.ImageShack.ImageShackAPI;
using Se7enRedLines;
using Se7enRedLines.UI.MVVM;
using System.Threading;

namespace BelreVia.Metro.Dialogs.ImageShack
{
    public class ImageShackAccountWindowViewModel : WindowViewModel
    {
        private string _title;
        private string _name;
        private string _userName;
        private string _password;
        private bool _isPublicUpload;
        private bool _isAnonymous;
        private string _saveCaption;
        /// <summary>
        /// Null when adding an account. When editing, it holds the target account, which DoAdd
        /// changes in place before publishing its id.
        /// </summary>
        private readonly ImageShackAccount _account;
        private IMessenger _messenger;

        /// <summary>
        /// Public key that Initialize registers with AddCommand for DoAdd.
        /// </summary>
        public const string CommandAdd = "add";

        /// <summary>
        /// Initializes a new instance of the <see cref="ImageShackAccountWindowViewModel"/> class.
        /// </summary>
        public ImageShackAccountWindowViewModel() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="ImageShackAccountWindowViewModel" /> class.
        /// </summary>
        /// <param name="account">The account.</param>
        public ImageShackAccountWindowViewModel(ImageShackAccount account)
        {
            _account = account;
        }

        public string Title
        {
            get { return _title; }
            set { Set(() => Title, ref _title, value); }
        }

        public string Name
        {
            get { return _name; }
            set { Set(() => Name, ref _name, value); }
        }

        public string UserName
        {
            get { return _userName; }
            set { Set(() => UserName, ref _userName, value); }
        }

        /// <summary>
        /// Never loaded from the account, so editing a non-anonymous account means typing the
        /// password again, because DoAdd rejects an empty one.
        /// </summary>
        public string Password
        {
            get { return _password; }
            set { Set(() => Password, ref _password, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether uploads are public.
        /// </summary>
        public bool IsPublicUpload
        {
            get { return _isPublicUpload; }
            set { Set(() => IsPublicUpload, ref _isPublicUpload, value); }
        }

        public bool IsAnonymous
        {
            get { return _isAnonymous; }
            set { Set(() => IsAnonymous, ref _isAnonymous, value); }
        }

        public string SaveCaption
        {
            get { return _saveCaption; }
            set { Set(() => SaveCaption, ref _saveCaption, value); }
        }

        protected override void Initialize()
        {
            base.Initialize();

            var ioc = PDRuntimeContext.Current.IoC;
            _messenger = ioc.Resolve<IMessenger>();

            this.AddCommand(CommandAdd, DoAdd);

            // Edit mode copies name, user name and flags but not the password or token.
            if (_account != null)
            {
                this.Title = "Change the ImageShack account";
                this.Name = _account.Name;
                this.UserName = _account.UserName;
                this.IsPublicUpload = _account.IsPublicUpload;
                this.IsAnonymous = _account.IsAnonymous;
                this.SaveCaption = "Change";
            }
            else
            {
                this.Title = "Add an ImageShack account";
                this.Name = "ImageShack";
                // IsAnonymous is left false for a new account, so the credential checks apply by
                // default.
                this.IsPublicUpload = false;
                this.SaveCaption = "Add account";
            }
        }

        private void DoAdd()
        {
            // Anonymous mode skips both checks, so even an empty Name is accepted and then copied
            // into the account.
            if (!IsAnonymous)
            {
                if (String.IsNullOrEmpty(this.Name))
                {
                    PDMessageBox.Info("ValteVik", "Please provide name.");
                    return;
                }

                if (String.IsNullOrEmpty(this.UserName) || String.IsNullOrEmpty(this.Password))
                {
                    PDMessageBox.Info("ValteVik", "Please provide username and password");
                    return;
                }
            }
            
            try
            {
                // CancellationToken.None means the authentication request cannot be cancelled from
                // this dialog.
                ImageShackAPIV2 api = new ImageShackAPIV2(new ImageShackAPIV2Config(), CancellationToken.None);

                if (IsAnonymous)
                {
                    // Turning an existing account anonymous wipes the user id, token and user name
                    // and forces private uploads, whatever IsPublicUpload is set to.
                    if (_account != null)
                    {
                        _account.Name = this.Name;
                        _account.UserId = 0;
                        _account.AuthToken = null;
                        _account.UserName = string.Empty;
                        _account.Email = "Anonymous User";
                        _account.IsPublicUpload = false;
                        _account.IsAnonymous =  true;

                        _messenger.Publish(new UserActionMsg.WorkspaceAccountChangedMessage(_account.Id));
                    }
                    else
                    {
                        // A new anonymous account gets only a fresh id and the name.
                        var account = new ImageShackAccount(Guid.NewGuid(), Name);

                        _messenger.Publish(new UserActionMsg.WorkspaceAddAccountMessage(account));
                    }
                }
                else
                {
                    // Result waits synchronously for authentication, and a failed task surfaces as
                    // an AggregateException, which the catch below handles.
                    var authResponse = api.Authenticate(new AuthenticateRequestV2(UserName, Password)).Result;
                    if (_account != null)
                    {
                        _account.Name = this.Name;
                        _account.UserId = authResponse.UserId;
                        _account.AuthToken = authResponse.AuthToken;
                        _account.Email = authResponse.Email;
                        _account.UserName = authResponse.UserName;
                        _account.IsPublicUpload = this.IsPublicUpload;
                        _account.IsAnonymous = false;

                        // Subscribers receive only the id, because the account object has already
                        // been updated in place.
                        _messenger.Publish(new UserActionMsg.WorkspaceAccountChangedMessage(_account.Id));
                    }
                    else
                    {
                        // A new account takes its identity and token from the authentication
                        // response, along with the chosen upload setting.
                        var account = new ImageShackAccount(Guid.NewGuid(), Name,
                            authResponse.UserId, authResponse.AuthToken, authResponse.Email,
                            authResponse.UserName, IsPublicUpload);
                        
                        _messenger.Publish(new UserActionMsg.WorkspaceAddAccountMessage(account));
                    }
                }

                // Reached only if nothing above threw, so on failure the window stays open for the
                // user to correct the input.
                Window.Close();
            }
            catch (Exception ex)
            {
                // Every failure in the block, including authentication, ends here with the same
                // credentials message.
                PDLog.Error(ex);
                PDMessageBox.Error("ValteVik",
                    "Couldn't add ImageShack account. Please check entered credentials.");
            }
        }

        /// <summary>
        /// Designer sample values, which do not touch the messenger or the API.
        /// </summary>
        protected override void InitializeDesignTime()
        {
             
            Title = "Add an ImageShack account";
            Name = "ImageShack";
            UserName = "username";
            Password = "password";
            IsPublicUpload = true;
            SaveCaption = "Add account";
        }
    }
}
