/*
 * Backs the sign-in dialog. Any change to the account name, email or password re-evaluates whether
 * the sign-in command may run, and that command passes all three to the license service. On
 * success it records analytics events on the dispatcher and closes the window. On failure it shows
 * an error box and leaves the window open. Another command swaps this dialog for the
 * activation-code dialog.
 */
using System;
using System.Windows.Threading;
using GalaSoft.MvvmLight.Messaging;
using SOLVARIO.Common;
using SOLVARIO.Core.Services;
using SOLVARIO.Core.UI;
using Se7enRedLines.UI.MVVM;

namespace BelreVia.Metro.Dialogs.ActivationDialog
{
	public class ValteVikSignInWindowViewModel : WindowViewModel
	{
		public const string CommandSignIn = "signin";
		public const string CommandToActivationCode = "toactivationcode";

		private string _accountName;
		private string _email;
		private string _password;

		private ILicenseService _licenseService;
		private IMessenger _messeger;

		public string AccountName
		{
			get { return _accountName; }
			set
			{
				Set( "AccountName", ref _accountName, value );
				OnFieldChanged();
			}
		}

		public string Email
		{
			get { return _email; }
			set
			{
				Set( "Email", ref _email, value );
				OnFieldChanged();
			}
		}

		public string Password
		{
			get { return _password; }
			set
			{
				Set( "Password", ref _password, value );
				OnFieldChanged();
			}
		}


		protected override void Initialize()
		{
			base.Initialize();
			var ioc = PDRuntimeContext.Current.IoC;
			_licenseService = ioc.Resolve<ILicenseService>();
			_messeger = ioc.Resolve<IMessenger>();

			AddCommand( CommandSignIn, DoSignIn, false, true );
			AddCommand( CommandToActivationCode, GoToActivationCode );
		}

		/// <summary>
		/// Closes this dialog first and then shows the activation dialog modally, so this call
		/// returns only after that dialog closes.
		/// </summary>
		void GoToActivationCode()
		{
			Window.Close();
			new ActivationWindow().ShowDialog();
		}

		void DoSignIn()
		{
			var accountName = AccountName;
			var email = Email;
			var password = Password;

			string error;
			var singed = _licenseService.SignIn( accountName, email, password, out error );
			if ( singed )
			{
				// Dispatcher.Invoke runs both tracking calls synchronously, so they finish before
				// the window closes.
				Dispatcher.Invoke( new Action( () =>
				{
					ValteVikAnalytics.Track( "desktop_app_login" );
					ValteVikAnalytics.TrackRunApp();
				} ) );
				Window.Close();
			}
			else
			{
				// An empty or null error string falls back to a generic message; otherwise the
				// service's text follows the "Couldn't sign in." prefix.
				if ( string.IsNullOrEmpty( error ) )
				{
					PDMessageBox.Error( "ValteVik", "Couldn't sign in. Your account is not activated or credentials are invalid. Contact us at contact@helpdesk.example." );
				}
				else
				{
					PDMessageBox.Error( "ValteVik", "Couldn't sign in. " + error );
				}
			}
		}

		private void OnFieldChanged()
		{
			var accountName = AccountName;
			var email = Email;
			var password = Password;

			// The sign-in command's state is set to true only when all three fields are non-empty;
			// a null or empty value in any field sets it to false.
			if ( string.IsNullOrEmpty( accountName ) || string.IsNullOrEmpty( email ) || string.IsNullOrEmpty( password ) )
			{
				ChangeCommandState( CommandSignIn, false, true );
			}
			else
			{
				ChangeCommandState( CommandSignIn, true, true );
			}
		}

		protected override void InitializeDesignTime()
		{
			AccountName = "ValteVik_Account";
			Email = "test@helpdesk.example";
			Password = "testpwd";
		}
	}
}
