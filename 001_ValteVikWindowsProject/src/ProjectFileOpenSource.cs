/*
 * Captures a chosen project package or session.json file together with a content fingerprint, so
 * that later reads can prove the bytes are unchanged. It also carries such captures across a
 * restart as command-line arguments. CaptureAsync validates the path and hashes the file.
 * OpenVerifiedAsync and ReadConfirmedManifestAsync reopen the file through that fingerprint and
 * turn a content mismatch into ProjectPackageSourceChangedException. Restart arguments encode each
 * file as Base64 JSON behind a fixed prefix, and ReadRestartRequest returns null for anything
 * malformed instead of throwing.
 */
using System.Collections.Concurrent;
using System.Text;
using System.Text.Json;

namespace ValteVik.Windows.Project;

/// <summary>Validated source file paired with its captured content fingerprint.</summary>
public sealed class ProjectFileOpenSource
{
    /// <summary>
    /// Each encoded file becomes one space-separated argument starting with this 25-character
    /// prefix, which is matched ordinally when read back.
    /// </summary>
    private const string RestartArgumentPrefix = "--valtevik-open-selected=";
    /// <summary>
    /// Cap on the whole joined argument string when writing, and on any single argument when
    /// reading.
    /// </summary>
    private const int MaximumRestartArgumentsLength = 24_000;

    private ProjectFileOpenSource(string path, ProjectFileFingerprint fingerprint)
    {
        Path = path;
        Fingerprint = fingerprint;
    }

    /// <summary>The validated normalized selected file path.</summary>
    public string Path { get; }

    /// <summary>Whether the source is a shareable project package.</summary>
    public bool IsPackage => ProjectImporter.IsProjectPackagePath(Path);

    /// <summary>Captured content identity for the exact opened file.</summary>
    internal ProjectFileFingerprint Fingerprint { get; }

    /// <summary>Compares content identity independent of filesystem timestamp precision.</summary>
    public bool MatchesContents(ProjectFileOpenSource other) =>
        string.Equals(Path, other.Path, StringComparison.OrdinalIgnoreCase) &&
        Fingerprint.Sha256 == other.Fingerprint.Sha256;

    /// <summary>Tests the supported source shapes without requiring existence.</summary>
    public static bool IsSupportedProjectFile(string path) =>
        ProjectImporter.IsProjectPackagePath(path) ||
        string.Equals(System.IO.Path.GetFileName(path), "session.json", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// The path is normalized before the shape check, so a relative input is judged by its resolved
    /// file name. The media version is read before hashing, and both a missing version and a change
    /// during hashing surface as ProjectPackageSourceChangedException.
    /// </summary>
    public static async Task<ProjectFileOpenSource> CaptureAsync(
        string path,
        CancellationToken token = default)
    {
        token.ThrowIfCancellationRequested();
        var source = System.IO.Path.GetFullPath(path);
        if (!IsSupportedProjectFile(source))
        {
            throw new InvalidDataException("Choose a .valtevik, legacy .actioncapture, or session.json file.");
        }
        ProjectPackageExporter.ValidateSourceFile(source);
        var version = ProjectMediaVersion.Read(source) ?? throw new ProjectPackageSourceChangedException();
        try
        {
            var fingerprint = await ProjectFileFingerprint.CaptureAsync(source, version, token)
                .ConfigureAwait(false);
            return new ProjectFileOpenSource(source, fingerprint);
        }
        catch (ProjectFileContentChangedException)
        {
            throw new ProjectPackageSourceChangedException();
        }
    }

    /// <summary>Captures a package source and proves it still names the opened manifest body.</summary>
    public static async Task<ProjectFileOpenSource> CaptureOpenedProjectAsync(
        OpenedProject project,
        CancellationToken token = default)
    {
        // Reads session.json inside the project directory, whether or not the project came from a
        // package.
        var source = await CaptureAsync(
            System.IO.Path.Combine(project.ProjectDirectory, "session.json"),
            token).ConfigureAwait(false);
        var currentManifest = await source.ReadConfirmedManifestAsync(token).ConfigureAwait(false);
        // Refuses the source when the manifest now on disk hashes differently from the body
        // recorded when the project was opened.
        if (project.ManifestDigest != ProjectManifestStore.ComputeManifestDigest(currentManifest))
        {
            throw new ProjectPackageSourceChangedException();
        }
        return source;
    }

    internal async Task<string> ReadConfirmedManifestAsync(CancellationToken token)
    {
        // The stream comes from the fingerprint check, so the text returned is the captured
        // content.
        await using var input = await OpenVerifiedAsync(token).ConfigureAwait(false);
        using var reader = new StreamReader(input);
        return await reader.ReadToEndAsync(token).ConfigureAwait(false);
    }

    internal async Task<System.IO.FileStream> OpenVerifiedAsync(CancellationToken token)
    {
        try
        {
            return await Fingerprint.OpenVerifiedAsync(Path, token).ConfigureAwait(false);
        }
        catch (ProjectFileContentChangedException)
        {
            throw new ProjectPackageSourceChangedException();
        }
    }

    /// <summary>Creates an ordered restart queue as a complete opaque restart argument structure.</summary>
    public static bool TryCreateRestartArguments(
        IEnumerable<ProjectFileOpenSource> files,
        out string arguments,
        bool holdUntilRequested = false)
        => TryCreateRestartQueueArguments(
            files.Select(file => new ProjectFileRestartRequest(
                file.Path,
                file,
                holdUntilRequested)),
            out arguments);

    public static bool TryCreateRestartQueueArguments(
        IEnumerable<ProjectFileRestartRequest> files,
        out string arguments)
    {
        var builder = new StringBuilder();
        foreach (var file in files)
        {
            // A request without a source is written with no fingerprint and SourceUnavailable set.
            // False flags are left out of the JSON.
            var encoded = Convert.ToBase64String(JsonSerializer.SerializeToUtf8Bytes(
                new RestartFile(
                    file.Path,
                    file.Source?.Fingerprint,
                    file.HoldUntilRequested,
                    file.Source is null)));
            // The first entry needs no separator. For example, with 100 characters already built,
            // the next entry fits only if 100 + 1 + 25 + its encoded length is at most 24,000.
            var separator = builder.Length == 0 ? 0 : 1;
            if (builder.Length + separator + RestartArgumentPrefix.Length + encoded.Length >
                MaximumRestartArgumentsLength)
            {
                // One entry that does not fit fails the whole queue, and the output is emptied
                // rather than left partial.
                arguments = string.Empty;
                return false;
            }

            if (separator != 0) builder.Append(' ');
            builder.Append(RestartArgumentPrefix).Append(encoded);
        }
        arguments = builder.ToString();
        return true;
    }

    public static ProjectFileOpenSource? FromRestartArgument(string argument)
        => FromRestartArgument(argument, out _);

    public static ProjectFileOpenSource? FromRestartArgument(
        string argument,
        out bool holdUntilRequested)
    {
        var request = ReadRestartRequest(argument);
        // False when the argument was rejected, as well as when the flag was not set.
        holdUntilRequested = request?.HoldUntilRequested == true;
        return request?.Source;
    }

    public static ProjectFileRestartRequest? ReadRestartRequest(string argument)
    {
        // Overlong or unprefixed arguments are rejected before any decoding.
        if (argument.Length > MaximumRestartArgumentsLength ||
            !argument.StartsWith(RestartArgumentPrefix, StringComparison.Ordinal))
        {
            return null;
        }

        try
        {
            var bytes = Convert.FromBase64String(argument[RestartArgumentPrefix.Length..]);
            var restart = JsonSerializer.Deserialize<RestartFile>(bytes);
            // The stored path must already be fully qualified and have a supported shape. A
            // relative path is not resolved against the current directory.
            if (restart?.Path is not { } restartPath ||
                !System.IO.Path.IsPathFullyQualified(restartPath) ||
                !IsSupportedProjectFile(restartPath))
            {
                return null;
            }
            var path = System.IO.Path.GetFullPath(restartPath);
            // An unavailable source is valid only when it came with no fingerprint. A fingerprint
            // paired with that flag is rejected.
            if (restart.SourceUnavailable)
            {
                return restart.Fingerprint is null
                    ? new ProjectFileRestartRequest(path, null, restart.HoldUntilRequested)
                    : null;
            }
            var restartFingerprint = restart.Fingerprint;
            // The fingerprint must have a positive version length, a SHA-256 digest of 64 hex
            // characters, and a UTC timestamp, or the argument is dropped.
            if (restartFingerprint is null ||
                restartFingerprint.Version.Length <= 0 ||
                restartFingerprint.Sha256 is not { Length: 64 } digest ||
                !digest.All(Uri.IsHexDigit) ||
                restartFingerprint.Version.LastWriteTimeUtc.Kind != DateTimeKind.Utc)
            {
                return null;
            }

            // No file is touched here. The decoded fingerprint stands as the earlier capture, so a
            // later OpenVerifiedAsync detects any change since then.
            return new ProjectFileRestartRequest(
                path,
                new ProjectFileOpenSource(path, restartFingerprint),
                restart.HoldUntilRequested);
        }
        catch (Exception ex) when (ex is ArgumentException or FormatException or IOException or JsonException or NotSupportedException)
        {
            // Only these decoding, path and JSON failures map to null. Other exceptions propagate.
            return null;
        }
    }

    /// <summary>
    /// Restart payload. Both flags are omitted when false and default to false when absent.
    /// </summary>
    private sealed record RestartFile(
        string Path,
        ProjectFileFingerprint? Fingerprint,
        [property: System.Text.Json.Serialization.JsonIgnore(
            Condition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingDefault)]
        bool HoldUntilRequested = false,
        [property: System.Text.Json.Serialization.JsonIgnore(
            Condition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingDefault)]
        bool SourceUnavailable = false);
}
