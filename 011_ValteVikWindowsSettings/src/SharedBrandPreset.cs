/*
 * Packages the brand name, accent colour, footer note and optional PNG logo from app preferences
 * into a versioned JSON file and back. FromPreferences, both ReadAsync overloads, WriteAsync and
 * ApplyTo all run Validate, so bad data surfaces as InvalidDataException. Reading caps the file
 * size, rejects a file that grows while being read, and converts JSON errors. Writing serializes
 * to a staging file in the target directory. It moves that file over the destination only after
 * re-checking that neither path is a reparse point, a device or the wrong kind of entry.
 */
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using ValteVik.Contracts;

namespace ValteVik.Windows.Settings;

public sealed record SharedBrandPreset
{
    public const int CurrentSchemaVersion = 1;
    public const string FileExtension = ".acbrand";
    public const int MaximumLogoBytes = 5 * 1024 * 1024;
    /// <summary>
    /// Upper bound on the serialized file in bytes, checked both when reading and before writing.
    /// </summary>
    public const int MaximumFileBytes = 7056042;
    /// <summary>
    /// Base64 length of a maximum-size logo, at four characters per three bytes rounded up, so
    /// 5,242,880 bytes give 6,990,508 characters; DecodeLogo rejects longer strings before
    /// decoding.
    /// </summary>
    private const int MaximumEncodedLogoLength = ((MaximumLogoBytes + 2) / 3) * 4;
    /// <summary>
    /// Camel-case names, a null LogoPng left out of the output, non-ASCII text written unescaped,
    /// indented output; the same options serve both reading and writing.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        WriteIndented = true
    };

    /// <summary>
    /// Deserialization fails if schemaVersion is absent from the JSON; Validate then rejects any
    /// value other than CurrentSchemaVersion.
    /// </summary>
    [JsonRequired]
    public int SchemaVersion { get; init; } = CurrentSchemaVersion;
    public required string Name { get; init; }
    public required string AccentHex { get; init; }
    public required string FooterNote { get; init; }

    /// <summary>
    /// Overrides the camel-case policy, which would give logoPng; System.Text.Json reads and writes
    /// the byte array as a base64 string.
    /// </summary>
    [JsonPropertyName("logoPNG")]
    public byte[]? LogoPng { get; init; }

    /// <summary>
    /// Validate runs on the new preset, so an over-long name or footer, a malformed accent or a
    /// non-PNG logo in the preferences throws instead of yielding a preset.
    /// </summary>
    public static SharedBrandPreset FromPreferences(AppPreferences preferences)
    {
        var preset = new SharedBrandPreset
        {
            Name = preferences.BrandName,
            AccentHex = preferences.AccentHex,
            FooterNote = preferences.FooterNote,
            LogoPng = DecodeLogo(preferences.BrandLogoBase64)
        };
        preset.Validate();
        return preset;
    }

    /// <summary>
    /// Returns a copy with the four brand fields replaced; the accent is stored in normalized
    /// #RRGGBB form and the logo re-encoded as base64, or null when absent.
    /// </summary>
    public AppPreferences ApplyTo(AppPreferences preferences)
    {
        Validate();
        return preferences with
        {
            BrandName = Name,
            AccentHex = NormalizeAccent(AccentHex),
            BrandLogoBase64 = LogoPng is null ? null : Convert.ToBase64String(LogoPng),
            FooterNote = FooterNote
        };
    }

    public static async Task<SharedBrandPreset> ReadAsync(string path, CancellationToken cancellationToken = default)
    {
        // False means nothing exists at the path; a directory, device or reparse point there
        // throws IOException from ValidateIfPresent instead.
        if (!ValidateIfPresent(path, isDirectory: false))
        {
            throw new FileNotFoundException("The brand preset file was not found.", path);
        }
        // FileShare.Read | Delete lets other processes read or delete the file while it is open,
        // but not write to it.
        await using var file = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Delete,
            bufferSize: 8192, FileOptions.Asynchronous | FileOptions.SequentialScan);
        return await ReadAsync(file, cancellationToken).ConfigureAwait(false);
    }

    public static async Task<SharedBrandPreset> ReadAsync(FileStream file, CancellationToken cancellationToken = default)
    {
        // Empty and oversized files are rejected before the buffer is allocated, which also keeps
        // the int cast in range.
        var length = file.Length;
        if (length <= 0 || length > MaximumFileBytes)
        {
            throw new InvalidDataException("The brand preset file size is unsupported.");
        }
        var bytes = new byte[(int)length];
        // ReadExactlyAsync throws EndOfStreamException if the file shrank below the length
        // measured above.
        await file.ReadExactlyAsync(bytes, cancellationToken).ConfigureAwait(false);
        // Any byte past the expected length means the file grew between the Length check and the
        // read.
        if (file.ReadByte() != -1)
        {
            throw new InvalidDataException("The brand preset file changed while being read.");
        }
        SharedBrandPreset? preset;
        try
        {
            // Malformed JSON or a missing required member raises JsonException, rethrown as
            // InvalidDataException with the original as inner exception.
            preset = JsonSerializer.Deserialize<SharedBrandPreset>(bytes, JsonOptions);
        }
        catch (JsonException exception)
        {
            throw new InvalidDataException("The file is not a valid ValteVik brand preset.", exception);
        }
        // A bare JSON null literal deserializes to null instead of throwing.
        if (preset is null)
        {
            throw new InvalidDataException("The brand preset is empty.");
        }
        preset.Validate();
        return preset;
    }

    public async Task WriteAsync(string path, CancellationToken cancellationToken = default, Action? authorizePublish = null)
    {
        // Validation, cancellation and the first authorization call come before any file system
        // work, so failing here leaves nothing on disk.
        Validate();
        cancellationToken.ThrowIfCancellationRequested();
        // The optional callback runs twice, here and just before the move; throwing from it aborts
        // the write.
        authorizePublish?.Invoke();
        var bytes = JsonSerializer.SerializeToUtf8Bytes(this, JsonOptions);
        if (bytes.Length > MaximumFileBytes)
        {
            throw new InvalidDataException("The brand preset file size is unsupported.");
        }
        var destination = Path.GetFullPath(path);
        var directory = Path.GetDirectoryName(destination)
            ?? throw new IOException("The brand preset destination has no parent directory.");
        // A missing directory is created; an existing non-directory or reparse point throws here
        // instead.
        if (!ValidateIfPresent(directory, isDirectory: true))
        {
            Directory.CreateDirectory(directory);
        }
        // Re-checks after creation; the return value is ignored because only a thrown exception
        // matters.
        ValidateIfPresent(directory, isDirectory: true);
        // The destination may be absent, but if present it must be a regular file and not a
        // directory.
        ValidateIfPresent(destination, isDirectory: false);
        // Staging in the same directory keeps the final move on one volume; the GUID gives a fresh
        // name and CreateNew fails rather than reuse an existing file.
        var staging = Path.Combine(directory, $".acbrand-{Guid.NewGuid():N}.saving");
        try
        {
            await using (var file = new FileStream(staging, FileMode.CreateNew, FileAccess.Write, FileShare.None,
                bufferSize: 8192, FileOptions.Asynchronous | FileOptions.WriteThrough))
            {
                await file.WriteAsync(bytes, cancellationToken).ConfigureAwait(false);
                // WriteThrough plus Flush(flushToDisk: true) push the bytes to storage before the
                // file is closed and moved.
                file.Flush(flushToDisk: true);
            }
            cancellationToken.ThrowIfCancellationRequested();
            // Both paths are checked again after the write, since either could have become a
            // reparse point or changed kind in the meantime.
            ValidateIfPresent(directory, isDirectory: true);
            ValidateIfPresent(destination, isDirectory: false);
            authorizePublish?.Invoke();
            // Overwrite replaces any existing preset with the fully written staging file in one
            // step.
            File.Move(staging, destination, overwrite: true);
        }
        finally
        {
            // After a successful move the staging file no longer exists; after a failure or
            // cancellation it is removed here.
            if (File.Exists(staging))
            {
                File.Delete(staging);
            }
        }
    }

    internal static byte[]? DecodeLogo(string? encoded)
    {
        // Preferences store "no logo" as an empty string.
        if (string.IsNullOrEmpty(encoded))
        {
            return null;
        }
        // Checking length first means an oversized string never gets its decoded buffer allocated.
        if (encoded.Length > MaximumEncodedLogoLength)
        {
            throw new InvalidDataException($"The brand preset logo is larger than {MaximumLogoBytes / 1024 / 1024} MiB.");
        }
        byte[] bytes;
        try
        {
            bytes = Convert.FromBase64String(encoded);
        }
        catch (FormatException exception)
        {
            throw new InvalidDataException("The brand logo is not base64 encoded.", exception);
        }
        // Decoded data must still fit MaximumLogoBytes and start with the PNG signature.
        ValidateLogo(bytes);
        return bytes;
    }

    private void Validate()
    {
        if (SchemaVersion != CurrentSchemaVersion)
        {
            throw new InvalidDataException("The brand preset version is unsupported.");
        }
        // StringInfo counts text elements, so a multi-code-point emoji counts once; the null
        // checks matter because JSON can supply null for these required members.
        if (Name is null || FooterNote is null
            || new StringInfo(Name).LengthInTextElements > 200
            || new StringInfo(FooterNote).LengthInTextElements > 1000)
        {
            throw new InvalidDataException("The brand preset name or footer is invalid or too long.");
        }
        // Called only for its checks; the normalized result is discarded, so AccentHex keeps its
        // original form until ApplyTo.
        NormalizeAccent(AccentHex);
        if (LogoPng is not null)
        {
            ValidateLogo(LogoPng);
        }
    }

    private static void ValidateLogo(ReadOnlySpan<byte> bytes)
    {
        if (bytes.Length > MaximumLogoBytes)
        {
            throw new InvalidDataException($"The brand preset logo is larger than {MaximumLogoBytes / 1024 / 1024} MiB.");
        }
        // This method checks only the signature and does not decode the image.
        if (!BrandLogoPng.HasPngSignature(bytes))
        {
            throw new InvalidDataException("The brand preset logo must be PNG data.");
        }
    }

    private static string NormalizeAccent(string value)
    {
        if (value is null)
        {
            throw new InvalidDataException("The brand preset accent colour is missing.");
        }
        // Trimmed and upper-cased first, so " #abc " becomes "#ABC", then "ABC" below, and is
        // returned as "#AABBCC".
        var normalized = value.Trim().ToUpperInvariant();
        // A blank or whitespace-only value falls back to the default accent instead of failing.
        if (normalized is [] or "")
        {
            return "#EC3013";
        }
        if (normalized[0] == '#')
        {
            normalized = normalized[1..];
        }
        // Only three or six hex digits pass, so "#12345" or "GGG" throw.
        if (normalized.Length is not (3 or 6) || !normalized.All(Uri.IsHexDigit))
        {
            throw new InvalidDataException("The brand preset accent colour is invalid.");
        }
        return normalized.Length == 3
            ? "#" + normalized[0] + normalized[0] + normalized[1] + normalized[1] + normalized[2] + normalized[2]
            : "#" + normalized;
    }

    // SECURITY: A directory, special file, or reparse point is refused before publication.
    private static bool ValidateIfPresent(string path, bool isDirectory)
    {
        FileAttributes attributes;
        try
        {
            // GetAttributes works on both files and directories, so one call classifies either
            // kind of path.
            attributes = File.GetAttributes(path);
        }
        catch (Exception exception) when (exception is FileNotFoundException or DirectoryNotFoundException)
        {
            // Absence is not an error here; each caller decides what a missing entry means.
            return false;
        }
        // ReparsePoint or Device always fails, as does a directory where a file is expected or the
        // reverse.
        if ((attributes & (FileAttributes.ReparsePoint | FileAttributes.Device)) != 0
            || attributes.HasFlag(FileAttributes.Directory) != isDirectory)
        {
            throw new IOException("The brand preset must use a regular file and directory.");
        }
        return true;
    }
}
