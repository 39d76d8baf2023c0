namespace ValteVik.Windows.Licensing;

/// <summary>What the licence center shows; derived from 006's LicenseStatus.</summary>
public enum LicenseState
{
    Unknown, Unlicensed, RequiresActivation, SubscriptionActive, SubscriptionPastDue, LifetimeOnly,
    SupportEnded, DeviceLimitReached, TrialPeriodicCheckDue, TrialExpiredLocked, ChallengeRequired,
    Revoked, IoFailure, PortableOffline, PortablePeriodicCheckDue, PortableRollbackDetected,
    PortableRequiresNetwork, PortableShowingLicenseCenter
}

public enum TeamCapability { SharedBrandPresets, Support }

public sealed record UpgradeQuote(bool Available, string FormattedPrice, string TermsText, Uri? TermsUri,
    TeamCapability AddedCapabilities)
{
    public static UpgradeQuote None { get; } = new(false, string.Empty, string.Empty, null, TeamCapability.Support);
}

/// <summary>Store-purchase stand-in: this build is not sold through an app store, so no purchase is ever held.</summary>
public static class StorePurchaseToken
{
    public static bool HasToken => false;
}

public static class LicensePresentation
{
    extension(LicenseStatus status)
    {
        /// <summary>
        /// Storage failure, revocation, an active licence, one waiting for activation, an expired
        /// trial, else unlicensed.
        /// </summary>
        public LicenseState State => status switch
        {
            { StorageUnavailable: true } => LicenseState.IoFailure,
            { ValidationError: LicenseValidationError.Revoked } => LicenseState.Revoked,
            { ActiveLicense: not null } => LicenseState.SubscriptionActive,
            { PendingLicense: not null } => LicenseState.RequiresActivation,
            { ExpiredTrial: not null } => LicenseState.TrialExpiredLocked,
            _ => LicenseState.Unlicensed
        };
        public bool IsAllowed => status.ActiveLicense is not null;
        public bool RequiresActivation => status.ActiveLicense is null && status.PendingLicense is not null;
        /// <summary>No upgrade is sold here (the store stand-in answers unpaid).</summary>
        public bool CanUpgrade => false;
        public UpgradeQuote UpgradeQuote => UpgradeQuote.None;
        public DateOnly? TrialEnd => (status.ActiveLicense ?? status.ExpiredTrial)?.ExpiresAt;
        /// <summary>This build is sold by key through the activation service, so the key form is offered.</summary>
        public bool LocalCommerceAvailable => true;
        public bool AccountManagementAvailable => false;
        public bool CanRelease => status.ActiveLicense is not null || status.CanFinishDeviceRelease;
    }
}
