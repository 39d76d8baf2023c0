/*
 * Backs the dialog that adds or edits an email account holding a name, recipient, subject and
 * body. Initialize resolves the messenger, fills the bound fields from the account given to the
 * constructor or from defaults, and registers the add command. That command either creates a new
 * account and publishes an add message, or writes the fields back into the existing account and
 * publishes a change message, then closes the window.
 */
using System;
using System.Runtime.CompilerServices;
using GalaSoft.MvvmLight.Messaging;
using SOLVARIO.Common;
using SOLVARIO.Common.Data;
using static BelreVia.Metro.UserActionMsg;

namespace BelreVia.Metro.Dialogs.Email
{
    public class EmailAccountWindowViewModel : Se7enRedLines.UI.MVVM.WindowViewModel {
        #region Private properties
        private string _title;
        private string _name;
        private string _recepient;
        private string _subject;
        private string _body;
        private string _saveCaption;

        private IMessenger _messenger;
        /// <summary>
        /// Null in add mode; otherwise the caller's object, which DoAdd mutates in place.
        /// </summary>
        private SOLVARIO.Common.Data.EmailAccount _account;
        #endregion

        #region Commands
        public const string CommandAdd = "add";
        #endregion
        #region Constructors
        public EmailAccountWindowViewModel() {}

        public EmailAccountWindowViewModel(EmailAccount account)
        {
            _account = account;            
        }

        #endregion
        #region Public properties

        /// <summary>
        /// Declared with new because the base type already has a Title member; code that holds this
        /// object as the base type reaches that member, not this one.
        /// </summary>
        public new string Title {
            get { return _title; }
            set { Set("Title", ref _title, value); }
        }

        public string Name {
            get { return _name; }
            set { Set("Name", ref _name, value); }
        }

        public string Recepient {
            get { return _recepient; }
            set { Set("Recepient", ref _recepient, value); }
        }

        public string Subject {
            get { return _subject; }
            set { Set("Subject", ref _subject, value); }
        }

        public string Body {
            get { return _body; }
            set { Set("Body", ref _body, value); }
        }

        public string SaveCaption {
            get { return _saveCaption; }
            set { Set("SaveCaption", ref _saveCaption, value); }
        }
        #endregion

        #region Protected methods

        protected override void Initialize()
        {
            base.Initialize();

            var ioc = PDRuntimeContext.Current.IoC;
            // Resolved before the command is registered, since DoAdd publishes through it.
            _messenger = ioc.Resolve<IMessenger>(); 

            if (_account != null)
            {
                Title = "Change the Email account";

                Name = _account.Name;
                Recepient = _account.Recepient;
                Subject = _account.Subject;
                Body = _account.Body;

                SaveCaption = "Change";
            }
            else
            {
                Title = "Add an Email account";

                Name = "Email";
                // A new account starts with no recipient and a prefilled subject and body for the
                // user to edit.
                Recepient = string.Empty;
                Subject = "Look through the file(s) in attachment";
                Body = "-- I have generated this using ValteVik.";

                SaveCaption = "Add account";
            }

            this.AddCommand(CommandAdd, DoAdd);
        }

        protected override void InitializeDesignTime()
        {

            Title = "Add an Email account";

            Name = "Email";
            Recepient = string.Empty;
            Subject = "Look through the file(s) in attachment";
            Body = "-- I have generated this using ValteVik.";

            SaveCaption = "Add account";
        }
        #endregion
        #region Private methods
        private void DoAdd()
        {

            // The fields are taken as they stand, with no check for empty values.
            if (_account == null)
            {
                // A new account gets a fresh Guid and is sent whole; the change path below sends
                // only the Id of the edited object.
                _account = new EmailAccount(Guid.NewGuid(), Name, Recepient, Subject, Body);
                _messenger.Publish(new WorkspaceAddAccountMessage(_account));
            }
            else
            {
                _account.Name = Name;
                _account.Recepient = Recepient;
                _account.Subject = Subject;
                _account.Body = Body;

                _messenger.Publish(new WorkspaceAccountChangedMessage(_account.Id));
            }

            // The window closes after either message, so add and change each end the dialog.
            Window.Close();
        }
        #endregion
    }
}
