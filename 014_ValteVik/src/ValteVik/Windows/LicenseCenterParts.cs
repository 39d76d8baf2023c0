using System.Globalization;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.Windows.ApplicationModel.Resources;

namespace ValteVik.Windows.Licensing;

/// <summary>The licence center's labels, read from the app's string table.</summary>
public static class LicenseCenterText
{
    /// <summary>
    /// The loader is created on first use and shared by every label.
    /// </summary>
    private static ResourceLoader? _resources;

    /// <summary>
    /// The string table entry is a composite format, filled with arguments in the current culture.
    /// </summary>
    internal static string Text(string key, params object?[] arguments) =>
        string.Format(CultureInfo.CurrentCulture, (_resources ??= new ResourceLoader()).GetString(key), arguments);

    extension(LicenseManager manager)
    {
        public string BuyLabel => Text("LicenseBuy");
        public string BaseOnlyLabel => Text("LicenseActivePro");
    }

    extension(LicenseStatus status)
    {
        // The trial check comes first, so a trial shows the trial title whatever its tier.
        public string Title => Text(status.ActiveLicense switch
        {
            { IsTrial: true } => "LicenseTrialActive",
            { Tier: LicenseTier.Team } => "LicenseActiveTeam",
            not null => "LicenseActivePro",
            _ => "LicenseTitle"
        });
        // Any licence with an expiry date gets the dated detail before tier is considered. The
        // date uses the culture's short format.
        public string Detail => status.ActiveLicense switch
        {
            { ExpiresAt: { } end } => Text("LicenseTrialActiveDetail", end.ToString("d", CultureInfo.CurrentCulture)),
            { Tier: LicenseTier.Team } => Text("LicenseActiveTeamDetail"),
            not null => Text("LicenseActiveProDetail"),
            _ => Text("LicenseUnlicensedDetail")
        };
        public string ManageLabel => Text("LicenseManage");
    }
}

public static class TeamEditionHelper
{
    private const string TeamRow = "TeamBenefit";

    /// <summary>
    /// Every capability except SharedBrandPresets shows the same text.
    /// </summary>
    public static string? BenefitText(TeamCapability capability) => LicenseCenterText.Text(
        capability == TeamCapability.SharedBrandPresets ? "LicenseTeamUpgradeIncludedBenefits" : "LicenseTeamPlusLayer");

    /// <summary>The base rows are those BuildLicenseBenefits made; Team adds its capabilities below them.</summary>
    public static void ApplyBenefits(StackPanel benefits, Products product)
    {
        // Rows tagged as Team are removed first, so repeated calls never duplicate them. ToList
        // copies the matches before the collection changes.
        foreach (var row in benefits.Children.OfType<TextBlock>().Where(row => Equals(row.Tag, TeamRow)).ToList())
            benefits.Children.Remove(row);
        if (product != Products.Team) return;
        foreach (var capability in Enum.GetValues<TeamCapability>())
            benefits.Children.Add(new TextBlock { Tag = TeamRow, Text = BenefitText(capability), TextWrapping = TextWrapping.Wrap });
    }
}

public static class TipHelper
{
    public static void SetToolTip(DependencyObject element, string text) => ToolTipService.SetToolTip(element, text);
}
