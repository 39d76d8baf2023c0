using ValteVik.Windows.Settings;

namespace ValteVik.Tests.Settings;

/// <summary>The settings navigation as the window builds it (each distinct section) and the pages the reset code resets.</summary>
public class SettingsSectionPagesTests
{
    [Fact]
    public void NavigationListsEachPageOnceUnderItsOwnName()
    {
        Assert.Equal(["Capture", "Intelligence", "Privacy", "Storage", "License", "Branding", "Integration", "General"],
            Enum.GetValues<SettingsSection>().Distinct().Select(section => section.ToString()));
    }

    [Fact]
    public void ResetIsOfferedOnThePagesTheResetCodeResets()
    {
        Assert.Equal([SettingsSection.Capture, SettingsSection.Intelligence, SettingsSection.Storage, SettingsSection.General],
            Enum.GetValues<SettingsSection>().Distinct().Where(SettingsNavigation.CanReset));
    }
}
