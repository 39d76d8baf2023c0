/*
 * Describes what to record (the primary display, one window or a screen region) and with which
 * capture settings, as immutable values. Static factories build a request for a source, and the
 * With methods validate their input and return a changed copy through a with expression, leaving
 * the original untouched. Private init accessors let those copies set mode, options, window
 * identity and display while callers can only read them.
 */
using ValteVik.Contracts;
using ValteVik.Windows.Project;

namespace ValteVik.Windows.Services;

public readonly record struct RecordingCaptureOptions(
    int CountdownSeconds,
    bool HighlightsActions,
    bool MergesTyping,
    bool FramesByDefault = true,
    int FramingTightness = 3,
    bool ShowsKeystrokes = true,
    bool RecordsMicrophone = false,
    string? MicrophoneDeviceID = null,
    bool RecordsCamera = false,
    string? CameraDeviceID = null,
    bool EditableCursor = false,
    bool GeneratesCaptions = false,
    RecordingSpeechLanguage SpeechLanguage = RecordingSpeechLanguage.English,
    bool AllowRawInput = false)
{
    /// <summary>
    /// Settings not named here keep their parameter defaults: framing tightness 3, keystrokes
    /// shown, no microphone, camera or captions. The countdown of 3 is one of the values
    /// WithOptions accepts.
    /// </summary>
    public static RecordingCaptureOptions Default { get; } = new(
        CountdownSeconds: 3,
        HighlightsActions: true,
        MergesTyping: true,
        FramesByDefault: true);

    /// <summary>The language captions are generated in for a recording with
    /// the given audio. Returns null when captions are off, microphone capture
    /// was off, or the file won't carry microphone speech at all.</summary>
    public RecordingSpeechLanguage? CaptionLanguageFor(RecordingAudioStatus audio) =>
        RecordsMicrophone && GeneratesCaptions && audio is
            RecordingAudioStatus.Microphone or RecordingAudioStatus.AudioAndMicrophone
        ? SpeechLanguage
        : null;
}

public sealed record RecordingRequest
{
    /// <summary>
    /// One shared instance; it can be shared because every change goes through a with expression
    /// and produces a new request.
    /// </summary>
    public static RecordingRequest PrimaryDisplay { get; } = new(RecordingSourceKind.PrimaryDisplay);

    private readonly RecordingSourceKind kind;
    /// <summary>
    /// A request keeps Fullscreen mode and the default options until WithMode or WithOptions
    /// replaces them.
    /// </summary>
    private readonly CaptureMode mode = CaptureMode.Fullscreen;
    private readonly RecordingCaptureOptions options = RecordingCaptureOptions.Default;
    private readonly nint windowHandle;
    private readonly CaptureWindowIdentity windowIdentity;
    private readonly LogicalRect? region;
    private readonly RecordingDisplay? confirmedDisplay;

    private RecordingRequest(
        RecordingSourceKind kind, nint windowHandle = default, LogicalRect? region = null)
    {
        this.kind = kind;
        this.windowHandle = windowHandle;
        this.region = region;
    }

    public RecordingSourceKind Kind => kind;

    public CaptureMode Mode
    {
        get => mode;
        private init => mode = value;
    }

    public RecordingCaptureOptions Options
    {
        get => options;
        private init => options = value;
    }

    /// <summary>
    /// The primary display never frames new steps, whatever the options say; a window or region
    /// request with default options does.
    /// </summary>
    public bool FramesNewSteps => Kind != RecordingSourceKind.PrimaryDisplay && Options.FramesByDefault;

    public RecordingRequest WithMode(CaptureMode mode)
    {
        // Only enum values from zero up to Fullscreen's value are accepted, so any mode declared
        // after Fullscreen, or a cast number out of that range, throws.
        if (mode < 0 || mode > CaptureMode.Fullscreen)
        {
            throw new ArgumentOutOfRangeException(nameof(mode), "This recorder supports desktop capture modes.");
        }

        return this with { Mode = mode };
    }

    public nint WindowHandle => windowHandle;
    public CaptureWindowIdentity WindowIdentity
    {
        get => windowIdentity;
        private init => windowIdentity = value;
    }

    public LogicalRect? Region => region;

    public RecordingRequest WithOptions(RecordingCaptureOptions options)
    {
        // Only these four exact countdowns pass; for example 4 throws.
        if (options.CountdownSeconds is not (0 or 3 or 5 or 10))
        {
            throw new ArgumentOutOfRangeException(nameof(options), "The capture countdown must be 0, 3, 5, or 10 seconds.");
        }

        if (options.FramingTightness is < 1 or > 5)
        {
            throw new ArgumentOutOfRangeException(nameof(options), "Framing tightness must be between 1 and 5.");
        }

        // A null device ID passes the check; only an ID that is present but empty or whitespace is
        // rejected.
        if (options.MicrophoneDeviceID is { } microphoneDeviceID && string.IsNullOrWhiteSpace(microphoneDeviceID))
        {
            throw new ArgumentOutOfRangeException(nameof(options), "A microphone endpoint ID cannot be empty.");
        }

        if (options.CameraDeviceID is { } cameraDeviceID && string.IsNullOrWhiteSpace(cameraDeviceID))
        {
            throw new ArgumentOutOfRangeException(nameof(options), "A camera device ID cannot be empty.");
        }

        // Catches a value cast into the enum that matches no declared member.
        if (!Enum.IsDefined(options.SpeechLanguage))
        {
            throw new ArgumentOutOfRangeException(nameof(options), "The selected speech language is unsupported.");
        }

        return this with { Options = options };
    }

    public static RecordingRequest ForWindow(nint windowHandle)
    {
        // Only the zero handle is rejected; whether the handle names a live window isn't checked.
        if (windowHandle == default)
        {
            throw new ArgumentException("A valid window handle is required.", nameof(windowHandle));
        }

        return new(RecordingSourceKind.Window, windowHandle);
    }

    /// <summary>
    /// Goes through ForWindow so the handle check still applies, then copies the window's identity
    /// onto the result.
    /// </summary>
    public static RecordingRequest ForSelectedWindow(RecordableWindowInfo window) =>
        ForWindow(window.Handle) with
        {
            WindowIdentity = window.Identity,
        };

    /// <summary>The display a region was chosen on.</summary>
    internal RecordingDisplay? ConfirmedDisplay
    {
        get => confirmedDisplay;
        private init => confirmedDisplay = value;
    }

    internal RecordingRequest WithConfirmedDisplay(RecordingDisplay? display) =>
        this with { ConfirmedDisplay = display };

    public static RecordingRequest ForRegion(LogicalRect region, RecordingDisplay? confirmedDisplay = null)
    {
        // Position is rounded half away from zero, so X 10.5 becomes 11. Width and height are
        // rounded, then cut down to an even number: 101.5 becomes 102 and stays 102, 3.4 becomes 3
        // and then 2, and 1.4 becomes 1 and then 0, which throws. A negative size also ends below
        // 2 and throws.
        double x = Math.Round(region.X, MidpointRounding.AwayFromZero);
        double y = Math.Round(region.Y, MidpointRounding.AwayFromZero);
        double width = Math.Floor(Math.Round(region.Width, MidpointRounding.AwayFromZero) / 2) * 2;
        double height = Math.Floor(Math.Round(region.Height, MidpointRounding.AwayFromZero) / 2) * 2;
        if (width < 2 || height < 2)
        {
            throw new ArgumentOutOfRangeException(nameof(region), "The region must be at least 2 x 2 pixels.");
        }

        return new RecordingRequest(
            RecordingSourceKind.Region,
            region: new LogicalRect(x, y, width, height))
        {
            ConfirmedDisplay = confirmedDisplay,
        };
    }
}
