using ValteVik.Windows.Export;

namespace ValteVik.Windows.Licensing;

public enum LicenseActivationResult { Unavailable, Declined, StartedPurchase, Activated }

public enum Products { Base, Team }

/// <summary>The price breakdown an upgrade shows before payment is confirmed.</summary>
public sealed record UpgradeReview(string PublisherDisplayName, string? FormattedSubtotal, string? FormattedProration,
    string? FormattedTotal, string? FormattedMonthlyEstimate, Uri? TermsUri, TeamCapability AddedCapabilities);

/// <summary>Where the licence terms of an item or capability are published.</summary>
public static class Signer
{
    private static readonly Uri TermsPage = new("https://vendor.example/terms/");
    public static string TermsUri(string itemId) => new Uri(TermsPage, Uri.EscapeDataString(itemId)).AbsoluteUri;
    public static string TermsUri(TeamCapability capability) => TermsUri(capability.ToString());
}

/// <summary>
/// What the licence center reads from 006's manager. This build is not sold through a store and keeps
/// no portable key, so no store purchase or upgrade is ever started and nothing is granted here.
/// </summary>
public static class LicenseCenterModel
{
    extension(LicenseManager manager)
    {
        public bool StoreAvailable => false;
        public Task<LicenseActivationResult> UpgradeAsync(Func<UpgradeReview, Task<bool>> review) =>
            Task.FromResult(LicenseActivationResult.Unavailable);
        public string CurrentItemId => manager.Current.ActiveLicense?.Id ?? string.Empty;
        /// <summary>The same mapping as the export gates: Pro, Team, anything else Trial.</summary>
        public ExportEntitlement DurableEntitlement => manager.Current.ActiveLicense?.Tier switch
        {
            LicenseTier.Pro => ExportEntitlement.Pro,
            LicenseTier.Team => ExportEntitlement.Team,
            _ => ExportEntitlement.Trial
        };
        public bool HadPreviousActivationOnDevice => manager.Current.CanFinishPreviousDeviceRelease;
        public string DisplaySourcePrefix => string.Empty;
        public string PortableCustomerEmail => (manager.Current.PendingLicense ?? manager.Current.ActiveLicense)?.Email ?? string.Empty;
        public string PortableCustomerEmailConfirmation => manager.PortableCustomerEmail;
        public bool KeyEntryTooLarge => false;
    }

    extension(LicenseStatus status)
    {
        /// <summary>006 licences have no grace period.</summary>
        public DateOnly? Grace => null;
        public DateOnly? Expiration => status.ActiveLicense?.ExpiresAt;
    }
}
