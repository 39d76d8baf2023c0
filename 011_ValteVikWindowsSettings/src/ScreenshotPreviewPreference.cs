/*
 * Persists whether the screenshot preview is pinned and which side it sits on as a "side,pinning"
 * text, using the same temporary-file-then-move save. It also sizes a column of up to three
 * preview cards to fit a work area.
 */
using ValteVik.Windows.Storage;

namespace ValteVik.Windows.Settings;

public sealed record ScreenshotPreviewPreference(bool IsPinned = true, bool OnLeft = false);

public sealed class ScreenshotPreviewPreferenceStore
{
    private readonly string _path;

    public ScreenshotPreviewPreferenceStore(string? root = null) =>
        _path = Path.Combine(root ?? AppStoragePaths.Root, "screenshot-preview");

    public ScreenshotPreviewPreference Load()
    {
        try
        {
            // "right,pinned", any unknown text and a read failure all give the default
            // pinned-right preference.
            return File.ReadAllText(_path) switch
            {
                "left,pinned" => new ScreenshotPreviewPreference(IsPinned: true, OnLeft: true),
                "left,unpinned" => new ScreenshotPreviewPreference(IsPinned: false, OnLeft: true),
                "right,unpinned" => new ScreenshotPreviewPreference(IsPinned: false, OnLeft: false),
                _ => new ScreenshotPreviewPreference(IsPinned: true, OnLeft: false),
            };
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException)
        {
            return new ScreenshotPreviewPreference(IsPinned: true, OnLeft: false);
        }
    }

    public void Save(ScreenshotPreviewPreference preference)
    {
        var directory = Path.GetDirectoryName(_path)!;
        Directory.CreateDirectory(directory);
        var temporary = Path.Combine(directory, $".screenshot-preview-{Guid.NewGuid():N}.saving");
        try
        {
            var side = preference.OnLeft ? "left" : "right";
            var pinning = preference.IsPinned ? "pinned" : "unpinned";
            File.WriteAllText(temporary, side + "," + pinning);
            File.Move(temporary, _path, overwrite: true);
        }
        finally
        {
            if (File.Exists(temporary)) File.Delete(temporary);
        }
    }
}

public readonly record struct ScreenshotPreviewLayout(
    double Width,
    double CardHeight,
    double Height)
{
    public const int CardLimit = 3;
    public const int CardWidth = 280;
    public const int CardMaximumHeight = 184;
    public const int CardSpacing = 10;
    public const int StackHeight = 54;
    public const int Inset = 18;

    /// <summary>
    /// The card width is workWidth minus both insets, clamped to 1..280. The remaining height after
    /// insets, gaps and any stack strip is split evenly, floored and clamped to 1..184. Example:
    /// workHeight 700 and count 5 give 3 visible cards, a stack of 64 and gaps of 20, leaving 580.
    /// 580/3 floors to 193, clamped to 184, so the height is 184*3+20+64=636.
    /// </summary>
    public static ScreenshotPreviewLayout Fit(
        double workWidth,
        double workHeight,
        int count)
    {
        // A zero or negative count returns an all-zero layout.
        if (count <= 0) return default;
        var visibleCount = Math.Min(count, CardLimit);
        var stack = count > CardLimit ? StackHeight + CardSpacing : 0;
        var verticalSpacing = CardSpacing * (visibleCount - 1);
        var availableHeight = workHeight - Inset * 2 - verticalSpacing - stack;
        var cardHeight = Math.Clamp(
            Math.Floor(availableHeight / visibleCount),
            1,
            CardMaximumHeight);

        return new ScreenshotPreviewLayout(
            Math.Clamp(workWidth - Inset * 2, 1, CardWidth),
            cardHeight,
            cardHeight * visibleCount + verticalSpacing + stack);
    }
}
