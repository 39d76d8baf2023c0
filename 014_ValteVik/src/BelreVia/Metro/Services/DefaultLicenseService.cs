using System;
using System.Globalization;
using AlroLio.Kernel;
using AlroLio.Kernel.Common.Licensing;
using GalaSoft.MvvmLight.Messaging;
using SOLVARIO.Common;
using SOLVARIO.Common.Log;
using SOLVARIO.Core.Services;
using static SOLVARIO.Common.AppMessages;

namespace BelreVia.Metro.Services
{
    /// <summary>
    /// The app's licence: an activated key (AlroLio LicenseManager) or a trial that starts on first run.
    /// After the trial, exports and publishes carry the watermark and only the remaining free count is allowed.
    /// Sign-in has no service here and is refused.
    /// </summary>
    public class DefaultLicenseService : ILicenseService
    {
        public const int TrialDays = 30;
        public const int FreeExportPublishCount = 3;
        private const string RegTrialStart = "TrialStart";
        private const string RegFreeCount = "FreeExportPublish";

        private readonly FreeFeaturesInfo _freeFeatures = new FreeFeaturesInfo();
        private DateTime _trialStart;

        public DefaultLicenseService()
        {
            string value;
            // A missing or unreadable trial start restarts the trial now. It is stored as a
            // round-trip "o" string, read back with RoundtripKind so it stays UTC.
            if (!RegistryHelper.TryGetValue(RegTrialStart, out value)
                || !DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out _trialStart))
            {
                _trialStart = DateTime.UtcNow;
                RegistryHelper.TrySetValue(RegTrialStart, _trialStart.ToString("o", CultureInfo.InvariantCulture));
            }
            int count;
            // The remaining free count comes from the registry; if it is missing or unparsable it
            // defaults to 3.
            _freeFeatures.ExportPublishCount = RegistryHelper.TryGetValue(RegFreeCount, out value) && int.TryParse(value, out count)
                ? count : FreeExportPublishCount;
            if (LicenseManager.LicenseEmail != null)
                User = new ValteVikUser { Email = LicenseManager.LicenseEmail };
        }

        public bool CanUseApp { get { return State != LicenseState.Expired; } }

        public bool CanExportPublish
        {
            // Activated and trial users have no limit. In any other state exports and publishes
            // need a free count above zero.
            get { return State == LicenseState.Activated || State == LicenseState.Trial || _freeFeatures.ExportPublishCount > 0; }
        }

        public bool IsValid { get { return State == LicenseState.Activated; } }

        public ValteVikUser User { get; private set; }

        public FreeFeaturesInfo FreeFeaturesInfo { get { return _freeFeatures; } }

        public LicenseState State
        {
            get
            {
                // Activation is checked first, so an activated key wins over both expiry and the
                // trial.
                if (LicenseManager.IsActivated)
                    return LicenseState.Activated;
                if (LicenseManager.IsExpired)
                    return LicenseState.Expired;
                // The trial lasts 30 days from the start time, measured in UTC.
                return DateTime.UtcNow < _trialStart.AddDays(TrialDays) ? LicenseState.Trial : LicenseState.TrialExpired;
            }
        }

        public DateTime? LicenseEndDate
        {
            get
            {
                if (LicenseManager.LicenseInfo != null)
                    return LicenseManager.LicenseInfo.ExpirationDate;
                // With no license info, the trial end is returned in local time for display.
                return _trialStart.AddDays(TrialDays).ToLocalTime();
            }
        }

        public void DecrementExportPublishCount()
        {
            // The count never goes below zero, and nothing is stored or published once it reaches
            // zero.
            if (_freeFeatures.ExportPublishCount <= 0)
                return;
            _freeFeatures.ExportPublishCount--;
            RegistryHelper.TrySetValue(RegFreeCount, _freeFeatures.ExportPublishCount.ToString(CultureInfo.InvariantCulture));
            Publish(new OnFreeFeaturesInfoChangedMessage());
        }

        public bool ApplyActivationCode(string activationCode)
        {
            // Blank codes are refused without calling Activate; other codes are trimmed first.
            if (string.IsNullOrWhiteSpace(activationCode) || !LicenseManager.Activate(activationCode.Trim()))
                return false;
            Publish(new OnLicenseChangedMessage());
            return true;
        }

        public bool SignIn(string accountName, string email, string password, out string error)
        {
            error = "The sign-in service is not available.";
            return false;
        }

        public void SignOut()
        {
            // Removes the installed key, so State falls back to the trial-based states.
            LicenseManager.UninstallLicense();
            User = null;
            Publish(new OnLicenseChangedMessage());
        }

        private static void Publish<T>(T message)
        {
            var context = PDRuntimeContext.Current;
            // Without a runtime context the default messenger is used.
            var messenger = context != null ? context.IoC.Resolve<IMessenger>() : Messenger.Default;
            messenger.Send(message);
        }
    }
}
