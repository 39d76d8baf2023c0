/*
 * Drives the add-or-edit How-To account dialog. Initialize fills the form from the passed account,
 * or with defaults when none was given, and registers the cancel and done commands. Done checks
 * that all four fields are filled and that the host name parses as a URI. It then writes the
 * values into an account object and asks a provider built from that account to connect. A failed
 * or throwing check discards a new account, or puts back an edited account's old name, login and
 * password. Success publishes an add or change message on the resolved messenger and closes the
 * window.
 */
using System;
using System.Runtime.InteropServices;
using GalaSoft.MvvmLight.Messaging;
using SOLVARIO.Common;
using SOLVARIO.Common.Data;
using SOLVARIO.Core.UI;
using SOLVARIO.Outputs.Remote.HowTo;
using BelreVia.Metro.Models;
using Se7enRedLines.UI.MVVM;
using UserActionMsg = BelreVia.Metro.UserActionMsg;

namespace BelreVia.Metro.Dialogs.HowTo
{
	public class HowToAccountWindowViewModel : WindowViewModel
	{
		private AccountOptionsModel.HowTo _options;
		private string _title;
		private string _saveCaption;

		public const String CommandCancel = "cancel";
		public const String CommandDone = "done";

		private IMessenger _messenger;

		/// <summary>
		/// Null in add mode until AddAccount builds one; in edit mode it is the caller's object and
		/// is modified in place.
		/// </summary>
		private HowToAccount _account;

		public HowToAccountWindowViewModel()
		{
		}

		public HowToAccountWindowViewModel(HowToAccount account)
		{
			_account = account;
		}

		public AccountOptionsModel.HowTo Options
		{
			get { return _options; }
			set { Set("Options", ref _options, value, false); }
		}

		public string Title
		{
			get { return _title; }
			set { Set("Title", ref _title, value, false); }
		}

		public string SaveCaption
		{
			get { return _saveCaption; }
			set { Set("SaveCaption", ref _saveCaption, value, false); }
		}

		/// <summary>
		/// Only name and login are copied from an existing account, so password and host name must
		/// be entered again before the done check passes.
		/// </summary>
		protected override void Initialize()
		{
			base.Initialize();
			if (_account != null)
			{
				Options = new AccountOptionsModel.HowTo
				{
					Name = _account.Name,
					Login = _account.Login
				};

				Title = "Change Professional-How-To account";
				SaveCaption = "Change";
			}
			else
			{
				Options = new AccountOptionsModel.HowTo
				{
					Name = "Porfessional-How-To",
				};

				Title = "Add a Professional-How-To account";
				SaveCaption = "Add account";
			}

			// Resolved once here and used only after a successful connection check.
			_messenger = PDRuntimeContext.Current.IoC.Resolve<IMessenger>();

			AddCommand(CommandCancel, () => { Window.Close(); });
			AddCommand(CommandDone, () =>
			{
				AddAccount(Options);
			});
		}

		/// <summary>
		/// Each failed check shows a message box and returns, leaving the window open; for example,
		/// a blank Password gives the fill-in error before the URI is ever tried.
		/// </summary>
		private void AddAccount(AccountOptionsModel.HowTo options)
		{
			if (String.IsNullOrEmpty(options.Login) || string.IsNullOrEmpty(options.Password)
				|| string.IsNullOrEmpty(options.HostName) || String.IsNullOrEmpty(options.Name))
			{
				PDMessageBox.Error("Need to fill in all fields", "Please fill in all the fields.");
				return;
			}

			try
			{
				// The Uri is built only to see whether it throws; a value without a scheme, such
				// as "example.com", fails here.
				new Uri(options.HostName);
			}
			catch (Exception)
			{
				PDMessageBox.Error("Invalid Host Name", "Host name should be valid URL (please see example).");
				return;
			}


			bool isNew = false;
			string oldName = null, oldLogin = null, oldPassword = null;
			// An existing account is changed in place before the connection check, so a failed
			// check restores its previous values.
			if (_account != null)
			{
				oldName = _account.Name;
				oldLogin = _account.Login;
				oldPassword = _account.Password;
				_account.Name = options.Name;
				_account.Login = options.Login;
				_account.Password = options.Password;
			}
			else
			{
				// A fresh Guid identifies the new account.
				_account = new HowToAccount(Guid.NewGuid(), options.Name, options.Login,
					options.Password);
				isNew = true;
			}

			try
			{
				// The provider is built from _account, which already holds the entered values, so
				// the check tests what the user typed.
				var provider = PDRuntimeContext.Current.IoC.Resolve<IHowToProviderFactory>().GetProvider(_account);
				var tryConnect = provider.TryConnect();

				if (!tryConnect)
				{
					PDMessageBox.Error("ValteVik",
						"Unable to connect to Professional-How-To. Please check credentials and server url.");

					// A rejected new account is dropped, so a later attempt creates another one
					// with a new Guid.
					if (isNew)
						_account = null;
					else
						RestoreAccount(oldName, oldLogin, oldPassword);
					return;
				}
			}
			catch (Exception)
			{
				PDMessageBox.Error("ValteVik",
					"Unable to connect to Professional-How-To. Please check credentials and server url.");
				if (isNew)
					_account = null;
				else
					RestoreAccount(oldName, oldLogin, oldPassword);
				return;
			}

			// New accounts are announced with the whole object; edited ones are announced by Id
			// only.
			if (isNew)
				_messenger.Publish(new UserActionMsg.WorkspaceAddAccountMessage(_account));
			else
				_messenger.Publish(new UserActionMsg.WorkspaceAccountChangedMessage(_account.Id));

			Window.Close();
		}

		/// <summary>
		/// Writes back values captured before the in-place edit; it runs only when _account was
		/// non-null on entry to AddAccount.
		/// </summary>
		private void RestoreAccount(string name, string login, string password)
		{
			_account.Name = name;
			_account.Login = login;
			_account.Password = password;
		}


		/// <summary>
		/// Sample values shown by the designer instead of running Initialize.
		/// </summary>
		protected override void InitializeDesignTime()
		{
			Title = "Add a Professional-How-To account";
			Options = new AccountOptionsModel.HowTo
			{
				Name = "How-To name",
				Login = "mylogin@site.com",
				Password = "passw0rd"
			};
			SaveCaption = "Add account";
		}
	}
}
