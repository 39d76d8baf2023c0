/*
 * Holds the per-step background look for screenshots and stores it as JSON in the project
 * directory. A style is padding, corner and shadow amounts plus at most one background: a named
 * gradient, a 24-bit color or an image id. ReadProjectStylesAsync checks that the file is regular
 * and local, reads it whole under a size cap and maps step ids to styles.
 * TryReadProjectStylesAsync turns data, IO and access failures into an empty map. Encode writes
 * the pair list the reader parses, and SaveAsync stores it through a staging file.
 */
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading.Tasks;

namespace ValteVik.Windows.Project;

public sealed record ScreenshotReplyStyle(ScreenshotReplyGradient? Gradient = null, uint? Color = null, Guid? Image = null, int Padding = 0, int Corners = 0, int Shadow = 0)
{
    public static ScreenshotReplyStyle Default { get; } = new();
    public const string FileName = "reply-style.json";
    internal const int MaximumStyleBytes = 4 * 1024 * 1024;
    public const int MaximumImageSide = 1920;
    public const int MaximumImageBytes = 16 * 1024 * 1024;

    /// <summary>
    /// Uses upper-case hyphenated GUID text, so the name is "background-", then 8-4-4-4-12 hex
    /// digits, then ".png".
    /// </summary>
    public static string BackgroundFileName(Guid id) =>
        $"background-{id.ToString("D").ToUpperInvariant()}.png";

    /// <summary>
    /// True only when every amount is in range, Color fits in 24 bits, any Gradient is a defined
    /// enum value, and at most one of Gradient, Color and Image is set.
    /// </summary>
    public bool IsValid => Padding is >= 0 and <= 25 && Corners is >= 0 and <= 25 && Shadow is >= 0 and <= 100 && Color is null or <= 0xffffff &&
        (Gradient is null || Enum.IsDefined(Gradient.Value)) &&
        (Gradient is null || (Color is null && Image is null)) && (Color is null || Image is null);

    /// <summary>
    /// All three background fields are replaced, so passing only a color clears any gradient or
    /// image. On the unchanged Default with some background, padding 10, corners 4 and shadow 45
    /// are applied first. For example, Default.WithBackground(color: 0x112233) gets those amounts
    /// plus the color, while other styles keep their own amounts.
    /// </summary>
    public ScreenshotReplyStyle WithBackground(ScreenshotReplyGradient? gradient = null, uint? color = null, Guid? image = null) =>
        (this == Default && (gradient is not null || color is not null || image is not null) ? Default with { Padding = 10, Corners = 4, Shadow = 45 } : this) with
        {
            Gradient = gradient,
            Color = color,
            Image = image
        };

    /// <summary>
    /// Three 24-bit RGB stops per gradient; an undefined value throws ArgumentOutOfRangeException.
    /// </summary>
    public static uint[] GradientColors(ScreenshotReplyGradient gradient) => gradient switch
    {
        ScreenshotReplyGradient.Dusk => [0xaec8ff, 0x6a54bb, 0x6bd6ef],
        ScreenshotReplyGradient.Ocean => [0x091b52, 0x235bb0, 0x4ec8db],
        ScreenshotReplyGradient.Mint => [0xc4f8df, 0x62bdad, 0x387e89],
        ScreenshotReplyGradient.Sunset => [0xffa56b, 0xf46c92, 0x914b9c],
        ScreenshotReplyGradient.Lilac => [0xfae3f5, 0xbbacf1, 0x7367c0],
        ScreenshotReplyGradient.Slate => [0x5d7493, 0x37465e, 0x20293c],
        ScreenshotReplyGradient.Berry => [0x25205e, 0xa74986, 0xf78e9a],
        ScreenshotReplyGradient.Dawn => [0xf6b0b8, 0xeccdfa, 0x6c9cd9],
        ScreenshotReplyGradient.Sand => [0xfff3ce, 0xe9bf92, 0xaf797c],
        ScreenshotReplyGradient.Glacier => [0xe0f9ff, 0x9ec5ef, 0x6484bf],
        _ => throw new ArgumentOutOfRangeException(nameof(gradient))
    };

    internal static Task<IReadOnlyDictionary<Guid, ScreenshotReplyStyle>> LoadAsync(
        OpenedProject project, CancellationToken token)
        => ReadProjectStylesAsync(
            project.ProjectDirectory, project.Manifest.Steps.Select(step => step.Id), token);

    private static async Task<IReadOnlyDictionary<Guid, ScreenshotReplyStyle>> ReadProjectStylesAsync(
        string directory, IEnumerable<Guid> stepIds, CancellationToken token)
    {
        var path = new FileInfo(Path.Combine(directory, FileName));
        // A link at the path, even a dangling one, is not treated as absent; ValidateLocalFile
        // then rejects it.
        if (!path.Exists && path.LinkTarget is null)
        {
            return new Dictionary<Guid, ScreenshotReplyStyle>();
        }

        ValidateLocalFile(path);
        try
        {
            await using var stream = path.Open(FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Delete);
            if (stream.Length > MaximumStyleBytes)
            {
                throw new InvalidDataException("The screenshot style file is too large.");
            }

            var bytes = new byte[checked((int)stream.Length)];
            await stream.ReadExactlyAsync(bytes, token).ConfigureAwait(false);
            using var document = JsonDocument.Parse(bytes);
            var entry = document.RootElement;
            // A single root object applies one style to every given step id.
            if (entry.ValueKind == JsonValueKind.Object)
            {
                var legacy = Read(entry);
                return stepIds.ToDictionary(id => id, _ => legacy);
            }

            // Otherwise the root must be a flat array alternating step-id strings and style
            // objects, so its length must be even.
            if (entry.ValueKind != JsonValueKind.Array || entry.GetArrayLength() % 2 != 0)
            {
                throw new JsonException("Invalid screenshot style list.");
            }

            var result = new Dictionary<Guid, ScreenshotReplyStyle>();
            for (var index = 0; index < entry.GetArrayLength(); index += 2)
            {
                // A repeated step id makes Add throw, and malformed id text makes GetGuid throw;
                // the catch below rethrows both as InvalidDataException.
                result.Add(entry[index].GetGuid(), Read(entry[index + 1]));
            }

            return result;
        }
        catch (Exception exception) when (exception is JsonException or InvalidOperationException or FormatException or ArgumentException or KeyNotFoundException)
        {
            throw new InvalidDataException("The screenshot style file is invalid.", exception);
        }
    }

    internal static Task<IReadOnlyDictionary<Guid, ScreenshotReplyStyle>> TryLoadAsync(
        OpenedProject project, CancellationToken token)
        => TryReadProjectStylesAsync(
            project.ProjectDirectory, project.Manifest.Steps.Select(step => step.Id), token);

    /// <summary>
    /// An invalid, unreadable or inaccessible file yields an empty map, while cancellation still
    /// propagates.
    /// </summary>
    public static async Task<IReadOnlyDictionary<Guid, ScreenshotReplyStyle>> TryReadProjectStylesAsync(
        string directory, IEnumerable<Guid> stepIds, CancellationToken token)
    {
        try
        {
            return await ReadProjectStylesAsync(directory, stepIds, token).ConfigureAwait(false);
        }
        catch (Exception exception) when (exception is InvalidDataException or IOException or UnauthorizedAccessException)
        {
            return new Dictionary<Guid, ScreenshotReplyStyle>();
        }
    }

    /// <summary>
    /// Amounts are clamped rather than rejected, so a padding of 40 becomes 25 and a shadow of -5
    /// becomes 0.
    /// </summary>
    private static ScreenshotReplyStyle Read(JsonElement entry)
    {
        var values = entry.GetProperty("background").EnumerateObject();
        if (!values.MoveNext()) throw new JsonException("Missing screenshot background.");
        var background = values.Current;
        if (values.MoveNext()) throw new JsonException("Only one screenshot background is supported.");

        var value = entry.GetProperty("padding");
        var padding = Math.Clamp(value.GetInt32(), 0, 25);
        value = entry.GetProperty("corners");
        var corners = Math.Clamp(value.GetInt32(), 0, 25);
        value = entry.GetProperty("shadow");
        var shadow = Math.Clamp(value.GetInt32(), 0, 100);
        var style = new ScreenshotReplyStyle(Padding: padding, Corners: corners, Shadow: shadow);
        // Gradient names parse case-insensitively, and IsDefined rejects numeric text that names
        // no member, which falls to the unknown-background error. Color keeps only the low 24
        // bits.
        return background.Name switch
        {
            "none" => style,
            "gradient" when Enum.TryParse(background.Value.GetProperty("_0").GetString(), true, out ScreenshotReplyGradient gradient) && Enum.IsDefined(gradient) => style with { Gradient = gradient },
            "color" => style with { Color = background.Value.GetProperty("_0").GetUInt32() & 0xffffff },
            "image" => style with { Image = background.Value.GetProperty("_0").GetGuid() },
            _ => throw new JsonException("Unknown screenshot background.")
        };
    }

    /// <summary>
    /// Entries are sorted by step id, so the same styles encode to the same bytes. When several are
    /// set, Gradient wins over Color, and Color over Image.
    /// </summary>
    internal static byte[] Encode(IReadOnlyDictionary<Guid, ScreenshotReplyStyle> styles)
    {
        var entries = new List<object>(styles.Count * 2);
        foreach (var (id, style) in styles.OrderBy(pair => pair.Key))
        {
            var (name, value) = style.Gradient is { } gradient ? ("gradient", (object)new { _0 = gradient.ToString().ToLowerInvariant() }) :
                style.Color is { } color ? ("color", (object)new { _0 = color }) : style.Image is { } image ? ("image", (object)new { _0 = image.ToString("D").ToUpperInvariant() }) : ("none", (object)new { });
            var background = new Dictionary<string, object?> { [name] = value };
            entries.Add(id.ToString("D").ToUpperInvariant());
            entries.Add(new { background, padding = style.Padding, corners = style.Corners, shadow = style.Shadow });
        }

        var bytes = JsonSerializer.SerializeToUtf8Bytes(entries);
        // The output must fit the reader's cap so that it can be loaded again.
        if (bytes.Length > MaximumStyleBytes)
        {
            throw new InvalidDataException("The screenshot style file is too large.");
        }

        return bytes;
    }

    /// <summary>
    /// The destination and access checks run after the staging write and just before the
    /// overwriting move. A failure or cancellation before the move leaves the existing file
    /// untouched.
    /// </summary>
    internal static async Task SaveAsync(
        string directory, IReadOnlyDictionary<Guid, ScreenshotReplyStyle> styles,
        Func<bool> allowsStyleEditing, CancellationToken token)
    {
        var bytes = Encode(styles);
        var destination = Path.Combine(directory, FileName);
        var staging = Path.Combine(directory, $".reply-style-{Guid.NewGuid():N}.saving");
        try
        {
            await File.WriteAllBytesAsync(staging, bytes, token).ConfigureAwait(false);
            token.ThrowIfCancellationRequested();
            ValidateLocalFile(new FileInfo(destination));
            RequireStyleAccess(allowsStyleEditing);
            File.Move(staging, destination, true);
        }
        finally
        {
            // After a successful move the staging file is gone, and File.Delete does not throw for
            // a missing file.
            File.Delete(staging);
        }
    }

    internal static void RequireStyleAccess(Func<bool> allowsStyleEditing)
    {
        if (!allowsStyleEditing())
        {
            throw new UnauthorizedAccessException("Editing screenshot backgrounds requires Pro.");
        }
    }

    /// <summary>
    /// Rejects a path that is itself a link, whose parent is a reparse point, or that exists as a
    /// directory or reparse point. A missing plain path passes.
    /// </summary>
    internal static void ValidateLocalFile(FileInfo path)
    {
        if (path.LinkTarget is not null || File.GetAttributes(path.DirectoryName!).HasFlag(FileAttributes.ReparsePoint) ||
            Path.Exists(path.FullName) && (File.GetAttributes(path.FullName) & (FileAttributes.Directory | FileAttributes.ReparsePoint)) != 0)
        {
            throw new InvalidDataException("Screenshot styles require regular local files.");
        }
    }
}
