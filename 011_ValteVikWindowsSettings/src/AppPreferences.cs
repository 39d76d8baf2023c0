using System.Text.Json.Serialization;
using ValteVik.Contracts;
using ValteVik.Windows.Storage;

namespace ValteVik.Windows.Settings;

/// <summary>
/// Properties are init-only, so changing a setting means building a copy with a with-expression.
/// </summary>
public sealed record AppPreferences
{
    /// <summary>
    /// New instances take this version, and System.Text.Json keeps initializer values for absent
    /// properties, so a stored file without SchemaVersion also reads as this version.
    /// </summary>
    public const int CurrentSchemaVersion = 1;
    /// <summary>
    /// Also the AccentHex default below.
    /// </summary>
    public const string DefaultBrandAccent = "#EC3013";

    /// <summary>
    /// Schema version for future migrations.
    /// </summary>
    public int SchemaVersion { get; init; } = CurrentSchemaVersion;

    public CapturePreferences Capture { get; init; } = new();
    public GameToolsPreferences GameTools { get; init; } = new();
    /// <summary>
    /// Holds an ApplicationLanguage value; ApplicationLanguage.Normalize treats anything
    /// unrecognised as System.
    /// </summary>
    public string InterfaceLanguage { get; init; } = ApplicationLanguage.System;

    // ---- Capture & recording behaviour ----
    public bool OpensEditorAfterCapture { get; init; } = true;
    public bool ShowsNotificationIcon { get; init; } = true;
    public bool UsesGlobalScreenshotShortcut { get; init; } = true;
    /// <summary>
    /// Null means no override, so QuickScreenshotShortcut falls back to ScreenshotShortcut.Default.
    /// </summary>
    public ScreenshotShortcut? ScreenshotShortcutOverride { get; init; }
    public CaptureHotkeys DesktopHotkeys { get; init; } = new();

    /// <summary>
    /// Derived from ScreenshotShortcutOverride, so it is never written to JSON.
    /// </summary>
    [JsonIgnore]
    public ScreenshotShortcut QuickScreenshotShortcut =>
        ScreenshotShortcutOverride ?? ScreenshotShortcut.Default;

    // ---- Capture behaviour (frames, redaction, planning) ----
    public bool FramesByDefault { get; init; } = true;
    public bool AutomaticRedactionEnabled { get; init; } = true;

    /// <summary>Aggressiveness of automatic frame tightening.</summary>
    public int FramingTightness { get; init; } = 3;

    // ---- Cloud planning (AI) ----
    public bool CloudPlanningEnabled { get; init; }
    public bool AllowsCloudVisualAnalysis { get; init; }
    public string CloudEndpoint { get; init; } = "https://api.openai.com/v1";
    public string CloudModel { get; init; } = "gpt-5-mini";
    /// <summary>Step description language.</summary>
    public string OutputLanguage { get; init; } = "source";
    public int PlanningTimeoutSeconds { get; init; } = 120;

    // ---- Branding applied to exported guides ----
    public string BrandName { get; init; } = "";
    public string AccentHex { get; init; } = DefaultBrandAccent;
    /// <summary>Brand logo as a data URL or file path.</summary>
    public string BrandLogoBase64 { get; init; } = "";
    public string FooterNote { get; init; } = "";
    public bool IncludesWatermark { get; init; }
    public string WatermarkText { get; init; } = "";

    // ---- Export ----
    public string DefaultExportFormat { get; init; } = "pdf";
    public string ImageQuality { get; init; } = "high";

    /// <summary>Where new capture projects live.</summary>
    public CaptureProjectLocation ProjectLocation { get; init; } = new();

    /// <summary>Capture Project automatic-cleanup policy.</summary>
    public ProjectRetentionPolicy Retention { get; init; } = ProjectRetentionPolicy.Default;

    /// <summary>Default page layout for PDF Export.</summary>
    public PdfPageLayout PdfLayout { get; init; } = PdfPageLayout.Standard;

    // ---- Recording captions ----
    public bool GenerateTranscriptByDefault { get; init; }
    /// <summary>Speech language tag last chosen for captions; null means automatic. The recording panel sets it in place.</summary>
    public string? PreferredSpeechLanguage { get; set; }
    public string? CameraId { get; init; }

    /// <summary>The preferences AppPreferencesStore loaded or saved last.</summary>
    public static AppPreferences Current { get; internal set; } = new();
}

/// <summary>Whether a window off every display may be recorded with the screen around it.</summary>
public sealed record GameToolsPreferences(bool AllowSurroundingScreen = false);
