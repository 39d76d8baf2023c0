/*
 * Builds the values that project library cards and list rows bind to. Each row wraps a project
 * item and exposes its labels, visibilities, thumbnail and tag badges. Each badge gets a colour
 * set from a fixed palette, chosen by hashing the tag text. A tag therefore keeps the same colours
 * wherever it appears, whatever its letter case.
 */
using System.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using ValteVik.Windows.Project;

namespace ValteVik.Windows;

// COLOR BY IDENTITY: The backdrop and text colors change in unison, which keeps the
// dynamically assigned badge understandable as one entity rather than two independent tints.
public sealed record LibraryTagBadge(
    string Title,
    SolidColorBrush Foreground,
    SolidColorBrush Background,
    SolidColorBrush Border)
{
    /// <summary>
    /// Hashes the lowercased UTF-8 title with 64-bit FNV-1a, so "Demo" and "demo" land on the same
    /// palette entry.
    /// </summary>
    internal static LibraryTagBadge Create(string title)
    {
        var hash = 1469598103934665603UL;
        foreach (var value in Encoding.UTF8.GetBytes(title.ToLowerInvariant()))
        {
            hash = (hash ^ value) * 1099511628211UL;
        }

        // The remainder after dividing by the six palette entries gives the index. It is always in
        // range because the hash is unsigned.
        var palette = Palette[(int)(hash % (ulong)Palette.Length)];
        return new(title, palette.Foreground, palette.Background, palette.Border);
    }

    private static readonly (SolidColorBrush Foreground, SolidColorBrush Background, SolidColorBrush Border)[] Palette =
    {
        (Brush(0x7EDDD2), Brush(0x203734), Brush(0x35625C)),
        (Brush(0x8DC4FF), Brush(0x203345), Brush(0x355A7A)),
        (Brush(0xF1C56A), Brush(0x3A3020), Brush(0x6D572C)),
        (Brush(0x93D581), Brush(0x253923), Brush(0x466B3E)),
        (Brush(0xE7A0C3), Brush(0x3D2732), Brush(0x70465A)),
        (Brush(0xBDAAE9), Brush(0x302A3D), Brush(0x554873))
    };

    /// <summary>
    /// Splits a 0xRRGGBB value into bytes and adds full alpha. For example, 0x7EDDD2 gives red
    /// 0x7E, green 0xDD and blue 0xD2.
    /// </summary>
    private static SolidColorBrush Brush(uint hex) => new(global::Windows.UI.Color.FromArgb(
        255, (byte)(hex >> 16), (byte)(hex >> 8), (byte)hex));
}

public sealed record ProjectLibraryRow(
    ValteVik.Windows.Project.ProjectLibraryItem Project,
    string CaptureLabel,
    string CountLabel,
    string CreatedLabel,
    string UpdatedLabel,
    string PinLabel,
    string? InterruptedLabel,
    bool IsEditing,
    bool HighlightsStepCount)
{
    /// <summary>The library the row was listed from; a row from a replaced library is not acted on.</summary>
    public ValteVik.Windows.Project.ProjectLibrary? Library { get; init; }
    public string Name => Project.Name;
    public string ManifestPath => Project.ManifestPath;
    public Visibility PinVisibility => IsEditing ? Visibility.Collapsed : Visibility.Visible;
    public string PinGlyph => Project.IsPinned ? "\uE841" : "\uE718";
    public Visibility InterruptedVisibility => InterruptedLabel is null ? Visibility.Collapsed : Visibility.Visible;
    /// <summary>
    /// This property and the next are opposites, so exactly one of the two count labels shows.
    /// </summary>
    public Visibility StandardCountVisibility => HighlightsStepCount ? Visibility.Collapsed : Visibility.Visible;
    public Visibility RecentCountVisibility => HighlightsStepCount ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>
    /// Cards show at most two badges and lists show three. The remaining-tags text for each layout
    /// summarises the tags left over.
    /// </summary>
    public IReadOnlyList<LibraryTagBadge> CardTags =>
        Project.Tags.Take(2).Select(LibraryTagBadge.Create).ToArray();
    public IReadOnlyList<LibraryTagBadge> ListTags =>
        Project.Tags.Take(3).Select(LibraryTagBadge.Create).ToArray();
    public string AllTags => string.Join(", ", Project.Tags);
    public string? CardRemainingTags => RemainingTags(visible: 2);
    public string? ListRemainingTags => RemainingTags(visible: 3);
    /// <summary>
    /// A new BitmapImage is built on each read and decoded at 600 pixels wide. A project without a
    /// thumbnail path yields null.
    /// </summary>
    public Microsoft.UI.Xaml.Media.Imaging.BitmapImage? Thumbnail =>
        Project.ThumbnailPath is { } path
            ? new()
            {
                DecodePixelWidth = 600,
                UriSource = new System.Uri(path)
            }
            : null;

    /// <summary>
    /// With five tags and two visible this returns "+3". When there are no more tags than visible
    /// slots, it returns null.
    /// </summary>
    private string? RemainingTags(int visible) =>
        Project.Tags.Count > visible ? $"+{Project.Tags.Count - visible}" : null;
}
