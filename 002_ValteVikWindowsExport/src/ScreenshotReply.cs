/*
 * Holds one already-encoded PNG, or one project screenshot reference, and checks access each time
 * it is read. The Notion artifact and the share attachment copy their byte buffer to a destination
 * stream in 64 KiB chunks. They re-run cancellation, entitlement and the caller-supplied
 * validation callbacks before the first chunk, before every chunk and after the last, so a revoked
 * entitlement or a changed source stops a transfer partway. The preview source snapshots a step's
 * screenshot path, media version and style, and confirms the file's contents once into a cached
 * fingerprint that all later opens and renders go through. Any detected change sets a flag that is
 * never cleared, so IsCurrent and SameCard report false from then on.
 */
using System.IO;
using SkiaSharp;
using ValteVik.Contracts;
using ValteVik.Windows.Project;

namespace ValteVik.Windows.Export;

/// Refuses Notion's limit immediately after reading the already-generated PNG.
public sealed class ScreenshotReplyNotionImageTooLargeException : IOException
{
    public ScreenshotReplyNotionImageTooLargeException()
        : base("The screenshot reply exceeds the Notion image upload limit.") { }
}

/// One exact, entitlement-checked Notion image passed to the local companion.
public sealed class ScreenshotReplyNotionArtifact
{
    /// <summary>
    /// 20 × 1,048,576 = 20,971,520 bytes; a PNG of exactly that length is accepted, and one byte
    /// more is rejected by the constructor.
    /// </summary>
    public const int MaximumImageBytes = 20 * 1_048_576;
    public const string ImageName = "reply.png";
    public const string ImageContentType = "image/png";

    /// <summary>
    /// A 150,000-byte image goes out as writes of 65,536, 65,536 and 18,928 bytes, with access
    /// checks before each.
    /// </summary>
    private const int TransferChunkBytes = 64 * 1_024;
    private readonly byte[] _png;
    /// <summary>
    /// Invoked on every check rather than read once, so an entitlement change after construction is
    /// seen mid-transfer.
    /// </summary>
    private readonly Func<ExportEntitlement> _currentEntitlement;
    private readonly CancellationToken _lifetime;
    private readonly Action? _validateSource;
    private readonly Action? _validateTransfer;

    internal ScreenshotReplyNotionArtifact(
        Guid projectId,
        string title,
        byte[] png,
        Func<ExportEntitlement> currentEntitlement,
        CancellationToken lifetime,
        Action? validateSource,
        Action? validateTransfer)
    {
        // The size check runs before the empty check, so an oversized buffer raises the dedicated
        // IOException subtype.
        if (png.Length > MaximumImageBytes)
        {
            throw new ScreenshotReplyNotionImageTooLargeException();
        }
        if (png.Length == 0)
        {
            throw new InvalidDataException("The Notion image is empty.");
        }
        ProjectId = projectId;
        Title = title;
        // The array is stored as given, not copied, so later changes to the caller's buffer change
        // what is written.
        _png = png;
        _currentEntitlement = currentEntitlement;
        _lifetime = lifetime;
        _validateSource = validateSource;
        _validateTransfer = validateTransfer;
    }

    public Guid ProjectId { get; }

    public string Title { get; }

    public int ImageLength => _png.Length;

    /// <summary>
    /// Checks cancellation and entitlement, then source validation; the transfer callback is only
    /// run inside WriteImageAsync.
    /// </summary>
    public void RequireCurrentAccess()
    {
        RequireEntitlement();
        _validateSource?.Invoke();
    }

    private void RequireEntitlement()
    {
        _lifetime.ThrowIfCancellationRequested();
        ScreenshotReplyExporter.RequirePaidAccess(_currentEntitlement);
    }

    /// Streams the already-rendered image while preserving the UI-thread preview guard.
    public async Task WriteImageAsync(
        Stream destination,
        CancellationToken cancellationToken = default,
        Action? authorizeTransfer = null)
    {
        ArgumentNullException.ThrowIfNull(destination);
        // Either the artifact's lifetime or the caller's token cancels the chunk loop; the linked
        // source is disposed when the method ends.
        using var transfer = CancellationTokenSource.CreateLinkedTokenSource(
            _lifetime,
            cancellationToken);
        var token = transfer.Token;
        // All checks run before any byte is written, so a refused transfer leaves the destination
        // untouched.
        RequireCurrentAccess();
        authorizeTransfer?.Invoke();
        for (var offset = 0; offset < _png.Length; offset += TransferChunkBytes)
        {
            token.ThrowIfCancellationRequested();
            // Each chunk rechecks entitlement and the transfer callback, but not the source
            // callback.
            RequireEntitlement();
            _validateTransfer?.Invoke();
            authorizeTransfer?.Invoke();
            var length = Math.Min(_png.Length - offset, TransferChunkBytes);
            await destination.WriteAsync(_png.AsMemory(offset, length), token)
                .ConfigureAwait(false);
        }
        // A throw here happens after every byte was written, so the destination's contents alone
        // do not show the refusal.
        token.ThrowIfCancellationRequested();
        RequireCurrentAccess();
        authorizeTransfer?.Invoke();
    }
}

/// One exact previewable screenshot and confirmation copied from the project.
public sealed class ScreenshotReplyPreviewSource(
    CaptureStep step,
    string? path,
    ProjectMediaVersion? version,
    ScreenshotReplyStyle style)
{
    /// <summary>
    /// Set once via CompareExchange; later confirmations return it without reading the file again.
    /// </summary>
    private ProjectFileFingerprint? _confirmed;
    /// <summary>
    /// Stays 0 until Changed writes 1 and is never reset, so a source flagged once stays stale.
    /// </summary>
    private int _changed;

    public CaptureStep Step { get; } = step;

    public string? Path { get; } = path;

    public ProjectMediaVersion? Version { get; } = version;

    public ScreenshotReplyStyle Style { get; } = style;

    public Guid StepId => Step.Id;

    public static ScreenshotReplyPreviewSource Capture(OpenedProject project, CaptureStep step)
    {
        // Null when the step has no screenshot; Version is then null too, and IsCurrent is false.
        var path = project.ScreenshotPaths.GetValueOrDefault(step.Id);
        return new(
            step,
            path,
            path is null ? null : ProjectMediaVersion.Read(path),
            project.ScreenshotStyle(step.Id));
    }

    /// Plain presentation polling; no file is opened while preview or export is active.
    public bool IsCurrent =>
        Volatile.Read(ref _changed) == 0 &&
        Path is { } path &&
        Version is { } version &&
        ProjectMediaVersion.Read(path) == version;

    /// Preview converts a captured decode violation into ordinary changed-source refusal.
    public async Task<byte[]> RenderAsync(
        int width,
        int height,
        CancellationToken token = default)
    {
        await using var stream = await OpenConfirmedAsync(token).ConfigureAwait(false);
        return ScreenshotPngExporter.RenderCardPreview(stream, Step, width, height);
    }

    public async Task<ProjectFileFingerprint> ConfirmContentsAsync(CancellationToken token)
    {
        token.ThrowIfCancellationRequested();
        // Null path or version counts as changed, so a step without a screenshot cannot be
        // confirmed.
        if (!IsCurrent || Path is not { } path || Version is not { } expected)
        {
            throw Changed();
        }
        if (Volatile.Read(ref _confirmed) is { } verified)
        {
            return verified;
        }

        try
        {
            var fingerprint = await ProjectFileFingerprint.CaptureAsync(
                path,
                expected,
                token).ConfigureAwait(false);
            // If two callers race, the first stored fingerprint wins and both return it.
            return Interlocked.CompareExchange(ref _confirmed, fingerprint, null) ?? fingerprint;
        }
        catch (ProjectFileContentChangedException)
        {
            throw Changed();
        }
    }

    public async Task<FileStream> OpenConfirmedAsync(CancellationToken token = default)
    {
        var fingerprint = await ConfirmContentsAsync(token).ConfigureAwait(false);
        try
        {
            // Path is non-null here because ConfirmContentsAsync throws when it is null.
            return await fingerprint.OpenVerifiedAsync(Path!, token)
                .ConfigureAwait(false);
        }
        catch (ProjectFileContentChangedException)
        {
            throw Changed();
        }
    }

    /// <summary>
    /// Compares the path case-insensitively, version and style by equality, and the step through
    /// ScreenshotReplyStepsMatch on one-element arrays.
    /// </summary>
    public bool SameCard(ScreenshotReplyPreviewSource other) =>
        Volatile.Read(ref _changed) == 0 &&
        string.Equals(Path, other.Path, StringComparison.OrdinalIgnoreCase) &&
        Version == other.Version &&
        Style == other.Style &&
        ProjectLibrary.ScreenshotReplyStepsMatch(new[] { Step }, new[] { other.Step });

    public void RequireCurrent(OpenedProject project)
    {
        // The step is looked up by id in the current manifest; a removed step, a missing version
        // or a differing card all flag this source and throw.
        if (project.Manifest.Steps.FirstOrDefault(step =>
                step.Id == StepId) is not { } retainedStep ||
            Version is null ||
            !SameCard(Capture(project, retainedStep)))
        {
            throw Changed();
        }
    }

    /// <summary>
    /// Returns rather than throws, so call sites write throw Changed() and the compiler sees the
    /// branch end.
    /// </summary>
    internal ScreenshotReplyDeliveryChangedException Changed()
    {
        Volatile.Write(ref _changed, 1);
        return new ScreenshotReplyDeliveryChangedException();
    }
}

/// Hydrates one named attachment only while its confirmed slot is first read.
public sealed class ScreenshotReplyShareAttachment : IFileShareAttachment
{
    private const int TransferChunkBytes = 64 * 1_024;
    private readonly byte[] _png;
    private readonly int _screenshotCount;
    private readonly Func<ExportEntitlement> _currentEntitlement;
    private readonly CancellationToken _token;
    private readonly Action? _validateSource;
    private readonly Action? _validateContents;

    internal ScreenshotReplyShareAttachment(
        byte[] png,
        int screenshotCount,
        Func<ExportEntitlement> currentEntitlement,
        CancellationToken token,
        Action? validateSource,
        Action? validateContents)
    {
        _png = png;
        _screenshotCount = screenshotCount;
        _currentEntitlement = currentEntitlement;
        _token = token;
        _validateSource = validateSource;
        _validateContents = validateContents;
    }

    /// <summary>
    /// Exactly one screenshot gives "ValteVik.png"; any other count, including zero, gives
    /// "ValteVik-Reply.png".
    /// </summary>
    public string FileName =>
        _screenshotCount == 1 ? "ValteVik.png" : "ValteVik-Reply.png";

    /// <summary>
    /// Entitlement is checked through the exporter both before and after content validation.
    /// </summary>
    public void RequireCurrentAccess()
    {
        RequireTransferAccess();
        _validateContents?.Invoke();
        ScreenshotReplyExporter.RequireCurrentAccess(
            _screenshotCount,
            _currentEntitlement,
            ScreenshotReplyFormat.Png);
    }

    private void RequireTransferAccess()
    {
        _token.ThrowIfCancellationRequested();
        ScreenshotReplyExporter.RequireCurrentAccess(
            _screenshotCount,
            _currentEntitlement,
            ScreenshotReplyFormat.Png);
        _validateSource?.Invoke();
    }

    /// <summary>
    /// With an empty buffer the loop does not run and only the two full checks happen; every write
    /// uses the stored token.
    /// </summary>
    public async Task WriteToAsync(Stream destination)
    {
        RequireCurrentAccess();
        for (var offset = 0; offset < _png.Length; offset += TransferChunkBytes)
        {
            RequireTransferAccess();
            var length = Math.Min(_png.Length - offset, TransferChunkBytes);
            await destination.WriteAsync(_png.AsMemory(offset, length), _token)
                .ConfigureAwait(false);
        }
        RequireCurrentAccess();
    }
}
