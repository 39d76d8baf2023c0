using System.Text.Json;
using System.Text.Json.Serialization;
using ValteVik.Contracts;
using ValteVik.Windows.Storage;

namespace ValteVik.Windows.Settings;

/// <summary>
/// Reads and writes preferences.json under the app storage root. Saves replace the file
/// atomically; a missing or damaged file reads as the defaults.
/// </summary>
public sealed class AppPreferencesStore
{
    /// <summary>
    /// Enums are written as names, so renaming a member makes older files fail to parse. Such a
    /// file then loads as defaults.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web)
    {
        WriteIndented = true,
        Converters = { new JsonStringEnumConverter() }
    };
    private readonly string _path;
    private readonly string _pendingCredentialPath;
    /// <summary>
    /// Serializes saves only; loads are not gated.
    /// </summary>
    private readonly SemaphoreSlim _gate = new(1, 1);

    public AppPreferencesStore(string? root = null)
    {
        var directory = root ?? AppStoragePaths.Root;
        _path = Path.Combine(directory, "preferences.json");
        _pendingCredentialPath = Path.Combine(directory, "cloud-credential-change.pending");
    }

    /// <summary>Set between BeginCloudCredentialChange and CompleteCloudCredentialChange, across launches.</summary>
    public bool HasPendingCloudCredentialChange => File.Exists(_pendingCredentialPath);

    public void BeginCloudCredentialChange()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(_pendingCredentialPath)!);
        // Only the file's existence matters; the content stays empty.
        File.WriteAllText(_pendingCredentialPath, string.Empty);
    }

    /// <summary>
    /// Deleting a missing marker does not throw.
    /// </summary>
    public void CompleteCloudCredentialChange() => File.Delete(_pendingCredentialPath);

    public async Task<AppPreferences> LoadAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            await using var file = new FileStream(_path, FileMode.Open, FileAccess.Read, FileShare.Read, 4096, useAsync: true);
            // Also sets AppPreferences.Current. A file holding JSON null reads as defaults.
            return AppPreferences.Current = Normalize(await JsonSerializer.DeserializeAsync<AppPreferences>(file, JsonOptions, cancellationToken)
                .ConfigureAwait(false) ?? new AppPreferences());
        }
        catch (Exception error) when (error is FileNotFoundException or DirectoryNotFoundException
            or JsonException or NotSupportedException)
        {
            return AppPreferences.Current = new AppPreferences();
        }
    }

    /// <summary>
    /// Writes the normalized preferences. authorizePublish runs after the new file is written and
    /// before it replaces the old one; if it throws, nothing is replaced.
    /// </summary>
    public async Task<AppPreferences> SaveAsync(
        AppPreferences preferences, CancellationToken cancellationToken = default, Action? authorizePublish = null)
    {
        var normalized = Normalize(preferences);
        await _gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        // A unique name per save, so an abandoned temp file never blocks the next save.
        var temporary = $"{_path}.{Guid.NewGuid():N}.saving";
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
            // CreateNew fails rather than overwriting an existing file.
            await using (var file = new FileStream(temporary, FileMode.CreateNew, FileAccess.Write, FileShare.None, 4096, useAsync: true))
                await JsonSerializer.SerializeAsync(file, normalized, JsonOptions, cancellationToken).ConfigureAwait(false);
            // A cancellation here leaves the old file in place.
            cancellationToken.ThrowIfCancellationRequested();
            authorizePublish?.Invoke();
            File.Move(temporary, _path, overwrite: true);
            return AppPreferences.Current = normalized;
        }
        finally
        {
            // Removes the temp file whenever the move did not happen, including when
            // authorizePublish throws.
            if (File.Exists(temporary)) File.Delete(temporary);
            _gate.Release();
        }
    }

    public async Task<AppPreferences> SaveCaptureRegionAsync(LogicalRect region, CancellationToken cancellationToken = default)
    {
        // Reads the current file, with defaults if it is damaged, and changes only the capture
        // region.
        var current = await LoadAsync(cancellationToken).ConfigureAwait(false);
        return await SaveAsync(current with { Capture = current.Capture with { Region = region } }, cancellationToken)
            .ConfigureAwait(false);
    }

    /// <summary>The saved interface language, read before any window exists; null when none is readable.</summary>
    public string? ReadInterfaceLanguageForLaunch()
    {
        try
        {
            // Parses just this one property rather than the whole model, so the read stays cheap
            // before any window exists.
            using var document = JsonDocument.Parse(File.ReadAllText(_path));
            return document.RootElement.ValueKind == JsonValueKind.Object
                && document.RootElement.TryGetProperty("interfaceLanguage", out var language)
                && language.ValueKind == JsonValueKind.String
                    ? ApplicationLanguage.Normalize(language.GetString())
                    : null;
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException or JsonException)
        {
            return null;
        }
    }

    /// <summary>Replaces missing or unsupported values with their defaults.</summary>
    public static AppPreferences Normalize(AppPreferences preferences)
    {
        var defaults = new AppPreferences();
        return preferences with
        {
            SchemaVersion = AppPreferences.CurrentSchemaVersion,
            Capture = preferences.Capture?.IsSupported() == true ? preferences.Capture : defaults.Capture,
            InterfaceLanguage = ApplicationLanguage.Normalize(preferences.InterfaceLanguage),
            DesktopHotkeys = preferences.DesktopHotkeys ?? defaults.DesktopHotkeys,
            CloudEndpoint = preferences.CloudEndpoint ?? defaults.CloudEndpoint,
            CloudModel = preferences.CloudModel ?? defaults.CloudModel,
            OutputLanguage = preferences.OutputLanguage ?? defaults.OutputLanguage,
            PlanningTimeoutSeconds = Math.Clamp(preferences.PlanningTimeoutSeconds, 10, 600),
            BrandName = preferences.BrandName ?? "",
            AccentHex = preferences.AccentHex ?? defaults.AccentHex,
            BrandLogoBase64 = preferences.BrandLogoBase64 ?? "",
            FooterNote = preferences.FooterNote ?? "",
            WatermarkText = preferences.WatermarkText ?? "",
            DefaultExportFormat = preferences.DefaultExportFormat ?? defaults.DefaultExportFormat,
            ImageQuality = preferences.ImageQuality ?? defaults.ImageQuality,
            ProjectLocation = preferences.ProjectLocation ?? defaults.ProjectLocation,
            Retention = preferences.Retention ?? defaults.Retention,
            PdfLayout = preferences.PdfLayout ?? defaults.PdfLayout
        };
    }

    /// <summary>Throws when the candidate's custom project folder cannot hold captures.</summary>
    public static void ValidateProposedProjectLocation(
        AppPreferences candidate, string standard,
        IReadOnlyList<string> others)
    {
        // Only a custom folder is checked; the standard location passes without validation.
        if (candidate.ProjectLocation.CustomFolder is { } folder)
            CaptureProjectLocation.Validate(folder, standard, others);
    }
}
