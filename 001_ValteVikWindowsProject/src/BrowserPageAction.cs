using System.Diagnostics.CodeAnalysis;
using System.Text;
using System.Text.Json;
using ValteVik.Contracts;

namespace ValteVik.Windows.Project;

/// <summary>Browser-page action reported by the injected capture bridge.</summary>
/// <param name="Kind">Reported user action kind.</param>
/// <param name="Label">Human-readable action label, or null when unknown.</param>
/// <param name="Control">DOM-assigned identifier for the implicated control, or null.</param>
/// <param name="Form">DOM-assigned identifier for a submitted form, or null.</param>
/// <param name="SnapshotKey">Document and page-mutation key for a settled page, or null.</param>
public sealed record BrowserPageAction(
    BrowserPageActionKind Kind,
    string? Label,
    string? Control,
    string? Form = null,
    string? SnapshotKey = null)
{
    /// <summary>Script-visible host object name for the page capture bridge.</summary>
    public const string BindingName = "valteVikCaptureEvent";

    /// <summary>Document-scoped identifier common to control, form, and settled-page keys.</summary>
    public string? DocumentId => (Control ?? Form ?? SnapshotKey) is { Length: >= 34 } id
        ? id[..32]
        : null;

    /// <summary>CSS page size reported with the action, or null when unknown.</summary>
    public BrowserViewport? Viewport { get; init; }

    /// <summary>Returns whether an identifier has the bridge's opaque settled-page format.</summary>
    public static bool IsSnapshotKey(string id) =>
        id.Length is >= 34 and <= 48 &&
        id[32] == ':' &&
        id[..32].All(char.IsAsciiHexDigitLower) &&
        id[33..].All(char.IsAsciiDigit);

    /// <summary>Reads one Runtime.bindingCalled notification of the bridge for this context and token, or null.</summary>
    public static BrowserPageAction? ReadBinding(string notification, int context, string token)
    {
        try
        {
            using var message = JsonDocument.Parse(notification);
            var root = message.RootElement;
            if (ReadString(root, "name") != BindingName ||
                !root.TryGetProperty("executionContextId", out var id) || !id.TryGetInt32(out var sent) || sent != context ||
                ReadString(root, "payload") is not { } text) return null;
            using var payload = JsonDocument.Parse(text);
            var body = payload.RootElement;
            if (ReadString(body, "token") != token ||
                !Enum.TryParse<BrowserPageActionKind>(ReadString(body, "kind"), true, out var kind) ||
                !Enum.IsDefined(kind)) return null;
            var key = ReadString(body, "snapshotKey");
            return new BrowserPageAction(kind, ReadString(body, "label")?.Trim() ?? "", ReadString(body, "control"),
                ReadString(body, "form"), key is not null && IsOpaquePageId(key) ? key : null)
            {
                Viewport = body.TryGetProperty("viewport", out var viewport) ? ReadViewport(viewport) : null
            };
        }
        catch (JsonException) { return null; }
    }

    /// <summary>
    /// Both sides must be JSON integers that fit Int32 and lie in 1..32768. A fractional number
    /// fails TryGetInt32, so 800.5 yields null.
    /// </summary>
    internal static BrowserViewport? ReadViewport(JsonElement element) =>
        element.ValueKind == JsonValueKind.Object &&
        element.TryGetProperty("width", out var width) &&
        width.ValueKind == JsonValueKind.Number &&
        width.TryGetInt32(out var cssWidth) &&
        cssWidth is >= 1 and <= 32_768 &&
        element.TryGetProperty("height", out var height) &&
        height.ValueKind == JsonValueKind.Number &&
        height.TryGetInt32(out var cssHeight) &&
        cssHeight is >= 1 and <= 32_768
            ? new BrowserViewport(cssWidth, cssHeight)
            : null;

    /// <summary>
    /// Only a snapshot key whose digits start with 1-9 passes, so "…:0" and "…:07" are rejected.
    /// </summary>
    private static bool IsOpaquePageId(string id) =>
        IsSnapshotKey(id) && id[33] is >= '1' and <= '9';

    private static string? ReadString(JsonElement element, string key) =>
        element.ValueKind == JsonValueKind.Object &&
        element.TryGetProperty(key, out var value) &&
        value.ValueKind == JsonValueKind.String
            ? value.GetString()
            : null;
}

/// <summary>Result of exact snapshot identity probing one page.</summary>
public readonly record struct BrowserPageSnapshotStamp(string Key, BrowserViewport Viewport)
{
    /// <summary>Extracts one successful resolved key and exact CSS page size.</summary>
    public static BrowserPageSnapshotStamp? ReadEvaluation(string json)
    {
        // JsonDocument.Parse throws on malformed JSON and this method does not catch it, so only
        // well-formed JSON of the wrong shape yields null.
        using var document = JsonDocument.Parse(json);
        var root = document.RootElement;
        // Any "exceptionDetails" property rejects the reply even if a "result" is also present.
        // The key must match IsSnapshotKey and the viewport must pass ReadViewport.
        return root.ValueKind == JsonValueKind.Object &&
            !root.TryGetProperty("exceptionDetails", out _) &&
            root.TryGetProperty("result", out var result) &&
            result.ValueKind == JsonValueKind.Object &&
            result.TryGetProperty("value", out var value) &&
            BrowserPageAction.ReadViewport(value) is { } viewport &&
            value.TryGetProperty("key", out var keyElement) &&
            keyElement.ValueKind == JsonValueKind.String &&
            keyElement.GetString() is { } key &&
            BrowserPageAction.IsSnapshotKey(key)
                ? new BrowserPageSnapshotStamp(key, viewport)
                : null;
    }
}

/// <summary>Native window crop and viewport layout for one browser recording.</summary>
/// <param name="Crop">Even-aligned native crop of the browser pane.</param>
/// <param name="Layout">CSS page size and its device-pixel conversion.</param>
/// <param name="RasterizationScale">Native conversion used for the browser pane.</param>
public readonly record struct BrowserRecordingGeometry(
    BrowserRecordingCrop Crop,
    BrowserViewportLayout Layout,
    double RasterizationScale)
{
    /// <summary>Whether the page is unchanged since this geometry was observed.</summary>
    public bool MatchesPage(BrowserViewport viewport) => viewport == Layout.CssSize;
}

/// <summary>Native screen crop for one browser render pane.</summary>
public readonly record struct BrowserRecordingCrop(int X, int Y, int Width, int Height)
{
    /// <summary>Maps one native target-screen pointer into browser-pane coordinates.</summary>
    /// <param name="window">Target top-level window bounds in native coordinates.</param>
    /// <param name="screenPoint">Native target-screen pointer.</param>
    /// <param name="clamp">Project outside-pane pointers to the nearest edge.</param>
    /// <returns>A normalized point, or null for an invalid crop or an outside pointer.</returns>
    public LogicalPoint? NormalizePointer(LogicalRect window, LogicalPoint screenPoint, bool clamp)
    {
        // Adding in double keeps X + Width from overflowing int. Width and Height of at least 2
        // also keep the divisors below nonzero.
        if (X < 0 || Y < 0 || Width < 2 || Height < 2 ||
            !double.IsFinite(window.Width) || !double.IsFinite(window.Height) ||
            window.Width < X + (double)Width || window.Height < Y + (double)Height)
        {
            return null;
        }

        // Example: window X 100, crop X 8, Width 400, pointer X 308 gives (308 - 100 - 8) / 400 =
        // 0.5.
        var normalizedX = (screenPoint.X - window.X - X) / Width;
        var normalizedY = (screenPoint.Y - window.Y - Y) / Height;
        // NaN is rejected even when clamping, because Math.Clamp would pass it through. Without
        // clamping, the right and bottom edges are exclusive.
        if (!double.IsFinite(normalizedX) ||
            !double.IsFinite(normalizedY) ||
            (!clamp &&
                (normalizedX < 0d || normalizedX >= 1d ||
                 normalizedY < 0d || normalizedY >= 1d)))
        {
            return null;
        }

        return new LogicalPoint(
            Math.Clamp(normalizedX, 0d, 1d),
            Math.Clamp(normalizedY, 0d, 1d));
    }

    /// <summary>Resolves the published browser pane to an even native screen crop.</summary>
    /// <param name="windowScreenBounds">Outer frame in native virtual-screen coordinates.</param>
    /// <param name="clientScreenOrigin">Native origin of the browser host's client rectangle.</param>
    /// <param name="pane">Logical pane inside the browser host's client rectangle.</param>
    /// <param name="rasterizationScale">Authoritative native conversion for both pane axes.</param>
    /// <returns>The even intersected native crop, or null when it disappears.</returns>
    public static BrowserRecordingCrop? Resolve(
        LogicalRect windowScreenBounds,
        LogicalPoint clientScreenOrigin,
        LogicalRect pane,
        double rasterizationScale)
    {
        if (!double.IsFinite(rasterizationScale) || rasterizationScale <= 0d ||
            pane.Width <= 0d || pane.Height <= 0d)
        {
            return null;
        }

        // This is relative to the outer frame. Example: frame X 0, client origin X 8, pane X 10,
        // scale 1.5 gives left 23.
        var left = clientScreenOrigin.X - windowScreenBounds.X + pane.X * rasterizationScale;
        var top = clientScreenOrigin.Y - windowScreenBounds.Y + pane.Y * rasterizationScale;
        var right = left + pane.Width * rasterizationScale;
        var bottom = top + pane.Height * rasterizationScale;
        // A NaN pane size passes the earlier check but is caught here. The int.MaxValue bounds
        // keep the casts below in range.
        if (!double.IsFinite(left) || !double.IsFinite(top) ||
            !double.IsFinite(right) || !double.IsFinite(bottom) ||
            !double.IsFinite(windowScreenBounds.Width) ||
            !double.IsFinite(windowScreenBounds.Height) ||
            left < 0 || top < 0 || right > windowScreenBounds.Width ||
            bottom > windowScreenBounds.Height || right > int.MaxValue || bottom > int.MaxValue)
        {
            return null;
        }

        // Rounding left and top up and right and bottom down keeps the crop inside the pane.
        var x = (int)Math.Ceiling(left);
        var y = (int)Math.Ceiling(top);
        // "& ~1" rounds down to even. Example: right 474.5 and x 23 give 451, which becomes 450. A
        // span inside one pixel gives -1 & ~1 = -2, so null.
        var width = ((int)Math.Floor(right) - x) & ~1;
        var height = ((int)Math.Floor(bottom) - y) & ~1;
        return width < 2 || height < 2
            ? null
            : new BrowserRecordingCrop(x, y, width, height);
    }
}

/// <summary>
/// Decides whether a tab opened from a page comes to the foreground, using a
/// remembered background-opening pointer gesture on that page.
/// </summary>
public sealed class BrowserLinkTabOpening
{
    /// <summary>
    /// Tick values are compared against this as milliseconds.
    /// </summary>
    const long GestureLifetimeMilliseconds = 900;

    (int Page, long Tick)? _backgroundGesture;

    /// <summary>
    /// Remembers a background-opening pointer gesture and its timestamp; any other
    /// gesture forgets the one remembered.
    /// </summary>
    public void TrackPointer(int page, long tick, bool opensInBackground)
    {
        // Only the latest gesture is kept, so a foreground-opening gesture replaces a remembered
        // background one.
        _backgroundGesture = opensInBackground ? (page, tick) : null;
    }

    /// <summary>Forgets one remembered gesture.</summary>
    public void Clear() => _backgroundGesture = null;

    /// <summary>
    /// Takes and forgets the remembered gesture. Returns false when the source is not
    /// active, Control is held, or a recent background gesture on the same page is
    /// remembered; otherwise the tab comes to the foreground.
    /// </summary>
    public bool TakeForeground(
        int page,
        long tick,
        bool sourceIsActive,
        bool controlHeld)
    {
        var gesture = _backgroundGesture;
        // The gesture is consumed before any early return, so one call uses it up whatever the
        // result.
        Clear();
        if (!sourceIsActive || controlHeld)
        {
            return false;
        }

        if (gesture is { } opening)
        {
            var elapsed = tick - opening.Tick;
            // Only a same-page gesture 0..900 ms old keeps the tab in the background. Example:
            // gesture at 1000 and call at 1900 returns false, while 1901 returns true. Negative
            // elapsed counts as stale.
            return opening.Page != page || elapsed < 0 || elapsed > GestureLifetimeMilliseconds;
        }

        return true;
    }
}
