using global::Windows.Graphics.Imaging;
using global::Windows.Storage.Streams;
using ValteVik.Contracts;

namespace ValteVik.Windows.Services;

public enum RecordingSessionPhase { Idle, Preparing, CheckingEnvironment = Preparing, Starting, Recording, Active = Recording, Paused, Stopping, Finishing = Stopping, Saved, Failed }

public enum RecordingSourceKind { PrimaryDisplay, Display, Window, Region, GraphicsCapturePicker }

public enum RecordingEnvironmentSeverity { Blocker, Warning }

public enum RecordingStorageDecisionKind { Available, InsufficientSpace, Insufficient = InsufficientSpace, Unknown, CapacityUnavailable = Unknown }

/// <summary>The process behind a window, so a reused handle is not taken for the window that was chosen.</summary>
public readonly record struct CaptureWindowIdentity(uint ProcessID, long ProcessStartTime)
{
    public bool IsKnown => ProcessID != 0;
}

/// <summary>The optional camera could not start, so the recording did not start either.</summary>
public sealed class RecordingCameraStartException(Exception cause)
    : InvalidOperationException(cause.Message, cause);

/// <summary>A shortcut shown over the recording while it is fresh.</summary>
public sealed record RecordingKeyHint(
    TimeSpan VideoTime, string Label, nint Window, CaptureWindowIdentity Identity, DateTimeOffset ExpiresAt)
{
    public static readonly TimeSpan Lifetime = TimeSpan.FromSeconds(1.5);

    public TimeSpan Remaining => ExpiresAt - DateTimeOffset.UtcNow;

    public static bool Intersects(LogicalRect first, LogicalRect second) =>
        first.X < second.X + second.Width && second.X < first.X + first.Width &&
        first.Y < second.Y + second.Height && second.Y < first.Y + first.Height;
}

/// <summary>Step wording in the user's language, read through the app's localized templates.</summary>
public sealed class CaptureStepText(Func<string, string> template)
{
    public string Language => Read("CaptureStepLanguage", "en");

    /// <summary>The element's own label, or a localized name for what was acted on.</summary>
    public string TargetLabel(ObservedInteraction interaction) =>
        !string.IsNullOrWhiteSpace(interaction.Label) ? interaction.Label.Trim()
        : interaction.IsSecureInput ? Read("CaptureTargetSecureField", "password field")
        : !string.IsNullOrWhiteSpace(interaction.WindowTitle) ? interaction.WindowTitle.Trim()
        : Read("CaptureTargetScreen", "screen");

    private string Read(string key, string fallback) =>
        template(key) is { Length: > 0 } text && text != key ? text : fallback;
}

/// <summary>A step screenshot saved under the project's images folder.</summary>
public sealed record RecordingStepScreenshot(string File, LogicalRect Frame);

/// <summary>One decoded BGRA frame, stored as the file holds it; Rotation turns it upright.</summary>
public sealed class DecodedRecordingFrame(TimeSpan recordingTime, int width, int height, byte[] pixels, BitmapRotation rotation)
{
    public TimeSpan RecordingTime { get; } = recordingTime;
    public int Width { get; } = width;
    public int Height { get; } = height;
    public byte[] Pixels { get; } = pixels;
    public BitmapRotation Rotation { get; } = rotation;

    public (int Width, int Height) UprightSize =>
        Rotation is BitmapRotation.Clockwise90Degrees or BitmapRotation.Clockwise270Degrees
            ? (Height, Width) : (Width, Height);

    public async Task<IRandomAccessStream> EncodePngAsync(CancellationToken token)
    {
        var output = new InMemoryRandomAccessStream();
        try
        {
            var encoder = await BitmapEncoder.CreateAsync(BitmapEncoder.PngEncoderId, output).AsTask(token).ConfigureAwait(false);
            encoder.SetPixelData(BitmapPixelFormat.Bgra8, BitmapAlphaMode.Ignore, (uint)Width, (uint)Height, 96, 96, Pixels);
            encoder.BitmapTransform.Rotation = Rotation;
            await encoder.FlushAsync().AsTask(token).ConfigureAwait(false);
            output.Seek(0);
            return output;
        }
        catch
        {
            output.Dispose();
            throw;
        }
    }
}
