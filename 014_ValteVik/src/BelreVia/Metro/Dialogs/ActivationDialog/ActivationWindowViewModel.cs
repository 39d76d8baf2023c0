/*
 * Backs the activation dialog. The user types a license code, the code is parsed by
 * ValteVikActivationCodeHelper after a short pause, and the activate command applies it through
 * the license service. Each edit restarts a 300 ms timer, so parsing runs once per burst of typing
 * rather than on every keystroke. The dialog can also close itself and open the sign-in dialog
 * instead.
 */
using System;
using System.Windows.Threading;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.SharePoint.Client;
using SOLVARIO.Common;
using SOLVARIO.Core.Services;
using SOLVARIO.Core.UI;
using Se7enRedLines.UI.MVVM;

namespace BelreVia.Metro.Dialogs.ActivationDialog
{
	public class ActivationWindowViewModel : WindowViewModel
	{
		public const string CommandActivate = "activate";
		public const string CommandToSignin = "tosignin";


		private string _licenseCode;
		private ValteVikActivationCodeInfo _activationCodeInfo;
		private bool _codeIsInvalid;

		private ILicenseService _licenseService;
		private DispatcherTimer _licenseCodeThrottleTimer;

		/// <summary>
		/// License code
		/// </summary>
		public string LicenseCode
		{
			get { return _licenseCode; }
			// The timer restarts even when Set finds the value unchanged, so every assignment
			// leads to a new parse.
			set
			{
				Set( "LicenseCode", ref _licenseCode, value );
				OnLicenseCodeChanged();
			}
		}

		public ValteVikActivationCodeInfo ActivationCodeInfo
		{
			get { return _activationCodeInfo; }
			set
			{
				Set( "ActivationCodeInfo", ref _activationCodeInfo, value );
			}
		}

		public bool CodeIsInvalid
		{
			get { return _codeIsInvalid; }
			set { Set( "CodeIsInvalid", ref _codeIsInvalid, value ); }
		}


		protected override void Initialize()
		{
			base.Initialize();
			// The timer must exist before LicenseCode is first assigned below, because the setter
			// restarts it. The empty starting code then leads to a first parse that leaves the
			// code unflagged.
			_licenseCodeThrottleTimer = new DispatcherTimer( TimeSpan.FromMilliseconds( 300 ), DispatcherPriority.Normal, OnLicenseCodeThrottleTimer, Dispatcher );

			var ioc = PDRuntimeContext.Current.IoC;
			_licenseService = ioc.Resolve<ILicenseService>();

			AddCommand( CommandActivate, DoActivate, false, true );
			AddCommand( CommandToSignin, GoToSignIn );

			LicenseCode = string.Empty;
		}

		private void OnLicenseCodeThrottleTimer( object sender, EventArgs e )
		{
			OnLicenseCodeChangedWithThrottle();
		}

		void GoToSignIn()
		{
			Window.Close();
			new ValteVikSignInWindow().ShowDialog();
		}

		void DoActivate()
		{
			if ( _licenseService.ApplyActivationCode( LicenseCode ) )
			{
				Window.Close();
			}
		}

		void OnLicenseCodeChanged()
		{
			// Stop then Start resets the interval: edits at 0, 200 and 400 ms produce a single
			// parse at 700 ms.
			_licenseCodeThrottleTimer.Stop();
			_licenseCodeThrottleTimer.Start();
		}

		void OnLicenseCodeChangedWithThrottle()
		{
			// Stopping here makes the timer fire once per pause instead of repeating every 300 ms.
			_licenseCodeThrottleTimer.Stop();

			CodeIsInvalid = false;
			var licenseCode = LicenseCode;

			ValteVikActivationCodeInfo info;
			if ( ValteVikActivationCodeHelper.TryParseString( licenseCode, out info ) )
			{
				ActivationCodeInfo = info;
				ChangeCommandState( CommandActivate, true, true );
			}
			else
			{
				ActivationCodeInfo = null;
				ChangeCommandState( CommandActivate, false, true );
				CodeIsInvalid = true;
			}

			// Blank input fails to parse but is not flagged, so an empty box shows no error while
			// the activate command's state stays false.
			if ( CodeIsInvalid && string.IsNullOrWhiteSpace( licenseCode ) )
			{
				CodeIsInvalid = false;
			}
		}

		protected override void InitializeDesignTime()
		{
			LicenseCode = "ACTIVATION_CODE_PLACEHOLDER";
		}
	}
}
