using ValteVik.Windows.Settings;

namespace ValteVik.Tests.Settings;

public sealed class AppPreferencesStoreTests : IDisposable
{
    private readonly string _root = Directory.CreateTempSubdirectory("valtevik-settings").FullName;

    [Fact]
    public async Task Saved_preferences_load_back_and_give_the_launch_language()
    {
        var store = new AppPreferencesStore(_root);
        // SaveAsync returns the normalized preferences: " JA " resolves to Japanese and a timeout
        // of 5 comes back as 10.
        var saved = await store.SaveAsync(new AppPreferences
        {
            InterfaceLanguage = " JA ",
            BrandName = "Acme",
            CloudModel = "model-x",
            PlanningTimeoutSeconds = 5,
            DesktopHotkeys = new CaptureHotkeys { ManualShot = new ScreenshotShortcut('M', ScreenshotShortcutModifiers.Control | ScreenshotShortcutModifiers.Alt) }
        });

        var loaded = await new AppPreferencesStore(_root).LoadAsync();

        // The nested settings objects are copied over from saved, so this comparison covers the
        // flat values; hotkeys are checked on their own next.
        Assert.Equal(saved, loaded with { Capture = saved.Capture, DesktopHotkeys = saved.DesktopHotkeys, ProjectLocation = saved.ProjectLocation, Retention = saved.Retention, PdfLayout = saved.PdfLayout });
        Assert.Equal(saved.DesktopHotkeys, loaded.DesktopHotkeys);
        Assert.Equal(ApplicationLanguage.Japanese, loaded.InterfaceLanguage);
        Assert.Equal(10, loaded.PlanningTimeoutSeconds);
        Assert.Equal(ApplicationLanguage.Japanese, new AppPreferencesStore(_root).ReadInterfaceLanguageForLaunch());
    }

    [Fact]
    public async Task Capture_defaults_chosen_in_settings_load_back()
    {
        // The settings pickers offer Steps/Video and ActiveWindow/Display/Region.
        var capture = new CapturePreferences
        {
            Mode = ValteVik.Contracts.CaptureMode.Video, Target = ValteVik.Contracts.CaptureTarget.ActiveWindow,
            HighlightsActions = false, MergesTyping = false
        };
        await new AppPreferencesStore(_root).SaveAsync(new AppPreferences { Capture = capture });

        Assert.Equal(capture, (await new AppPreferencesStore(_root).LoadAsync()).Capture);
    }

    [Fact]
    public async Task Damaged_file_reads_as_defaults_and_a_refused_publish_keeps_the_old_file()
    {
        var store = new AppPreferencesStore(_root);
        var file = Path.Combine(_root, "preferences.json");
        // Truncated JSON, as left by an interrupted write.
        await File.WriteAllTextAsync(file, "{\"brandName\": \"Ac");

        Assert.Equal(new AppPreferences(), await store.LoadAsync());
        Assert.Null(store.ReadInterfaceLanguageForLaunch());

        // The injected publish step throws, so the save must fail without touching the existing
        // file.
        await Assert.ThrowsAsync<UnauthorizedAccessException>(() => store.SaveAsync(
            new AppPreferences { BrandName = "Acme" }, default, () => throw new UnauthorizedAccessException()));
        Assert.Equal("{\"brandName\": \"Ac", await File.ReadAllTextAsync(file));
        // No temporary file from the refused save may be left beside the old one.
        Assert.Single(Directory.GetFiles(_root));
    }

    public void Dispose() => Directory.Delete(_root, true);
}
