/*
 * Turns a project into an exportable document and renders its screenshots on demand. The
 * constructor checks the entitlement, fixes the image size limit and options, then filters the
 * manifest steps, parses their annotations and numbers the captured ones. It also keeps the
 * screenshot paths, styles and artwork opener for later rendering calls. RenderScreenshotPngAsync
 * encodes what RenderScreenshotAsync produces, and that method loads any backdrop wallpaper
 * through LoadWallpaperAsync. ForNotion strips the options down before calling the constructor.
 */
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using SkiaSharp;
using ValteVik.Contracts;
using ValteVik.Intelligence;
using ValteVik.Windows.Project;

namespace ValteVik.Windows.Export;

public sealed record ProjectExportOptions
{
    public string BrandName { get; init; } = "";
    public string AccentHex { get; init; } = "#EC3013";
    public byte[]? LogoPng { get; init; }
    public string FooterNote { get; init; } = "";
    public bool IncludesWatermark { get; init; }
    public string WatermarkText { get; init; } = "";
    public ProjectImageQuality ImageQuality { get; init; } = ProjectImageQuality.High;
    public PdfPageLayout PdfLayout { get; init; } = PdfPageLayout.Standard;

    /// <summary>
    /// Precedence is explicit text, then brand name, then nothing when a logo is present, then
    /// "ValteVik". It is always empty unless IncludesWatermark is set.
    /// </summary>
    internal string EffectiveWatermark =>
        IncludesWatermark
            ? WatermarkText.Length > 0
                ? WatermarkText
                : BrandName.Length > 0
                    ? BrandName
                    : LogoPng != null
                        ? string.Empty
                        : "ValteVik"
            : string.Empty;

    /// <summary>
    /// Returns a trimmed copy, or throws when the accent or logo is invalid. For example, " #ec3013
    /// " becomes "#EC3013", while "#abc" fails the seven-character check.
    /// </summary>
    internal ProjectExportOptions Normalized()
    {
        var accent = AccentHex.Trim().ToUpperInvariant();
        if (accent.Length != 7
            || accent[0] != '#'
            || !accent[1..].All(Uri.IsHexDigit))
        {
            throw new InvalidDataException("The export accent must use #RRGGBB.");
        }
        // The size limit is 5 × 1024 × 1024 = 5,242,880 bytes, and the PNG signature must also
        // match.
        if (LogoPng is not null
            && (LogoPng.Length > 5 * 1024 * 1024
                || !BrandLogoPng.HasPngSignature(LogoPng)))
            throw new InvalidDataException("The export brand logo must be a PNG of up to 5 MiB.");
        // The logo is copied, so later changes to the caller's array do not reach the normalized
        // options. Fields not listed here, such as IncludesWatermark and PdfLayout, carry over
        // unchanged.
        var normalized = this with
        {
            BrandName = BrandName.Trim(),
            AccentHex = accent,
            FooterNote = FooterNote.Trim(),
            WatermarkText = WatermarkText.Trim(),
            LogoPng = LogoPng?.ToArray(),
        };
        return normalized;
    }
}

public static class ProjectExportFormatExtensions
{
    /// <summary>
    /// Only Pdf, Html and Markdown map to an extension, and any other format value throws.
    /// </summary>
    public static string Extension(this ProjectExportFormat format) =>
        format switch
        {
            ProjectExportFormat.Pdf => ".pdf",
            ProjectExportFormat.Html => ".html",
            ProjectExportFormat.Markdown => ".md",
            _ => throw new ArgumentOutOfRangeException(nameof(format)),
        };
}

/// <summary>
/// Ordinal is the 1-based position among captured steps, and it stays null for steps that do not
/// count as captured.
/// </summary>
internal sealed record ExportBlock(
    CaptureStep Step,
    int? Ordinal,
    IReadOnlyList<RenderedAnnotation> Annotations);

internal sealed class ExportDocument
{
    private readonly IReadOnlyDictionary<Guid, ScreenshotReplyStyle>? _styles;
    private readonly string? _styleDirectory;
    private readonly Func<string, CancellationToken, Task<FileStream>>?
        _openConfirmedArtwork;
    public SessionManifest Manifest { get; }
    private IReadOnlyDictionary<Guid, string> ScreenshotPaths { get; }
    public IReadOnlyList<ExportBlock> Blocks { get; }
    public int StepCount { get; }
    public DocumentExportMetadata Metadata { get; }
    public ProjectExportOptions Options { get; }
    public int MaximumSourceImagePixel { get; }

    /// <summary>
    /// Returns null when no bitmap is produced. Otherwise the bitmap is encoded as PNG at quality
    /// 100 and disposed after encoding.
    /// </summary>
    internal async Task<byte[]?> RenderScreenshotPngAsync(
        ExportBlock block,
        CancellationToken token,
        bool requirePng = false)
    {
        using var bitmap = await RenderScreenshotAsync(block, token, requirePng)
            .ConfigureAwait(false);
        return bitmap is null
            ? null
            : ScreenshotReplyFormats.EncodeImage(
                bitmap,
                SKEncodedImageFormat.Png,
                100);
    }

    /// <summary>
    /// Returns null when the step has no screenshot path, or when an artwork opener is set but
    /// yields no stream. A step without its own style uses the default style, which skips backdrop
    /// composition.
    /// </summary>
    internal async Task<SKBitmap?> RenderScreenshotAsync(
        ExportBlock block,
        CancellationToken token,
        bool requirePng = false)
    {
        if (!ScreenshotPaths.TryGetValue(block.Step.Id, out var screenshotPath))
        {
            return null;
        }
        var style = _styles?.GetValueOrDefault(block.Step.Id)
            ?? ScreenshotReplyStyle.Default;
        // With an opener, the source bytes come from the opened stream. Without one, the renderer
        // reads screenshotPath directly.
        await using var sourceStream = _openConfirmedArtwork is null
            ? null
            : await _openConfirmedArtwork(screenshotPath, token)
                .ConfigureAwait(false);
        if (_openConfirmedArtwork is not null && sourceStream is null)
            return null;
        using var wallpaper = await LoadWallpaperAsync(style.Image, token)
            .ConfigureAwait(false);
        // Decoding and composition run on the thread pool. The stream and wallpaper stay alive
        // because their using scopes end only after this awaited task finishes.
        return await Task.Run(() =>
        {
            // With no stream, requirePng picks the validating renderer over the one that tolerates
            // unreadable files. With a stream, the flag is passed straight to the renderer.
            var source = sourceStream is null
                ? requirePng
                    ? StepImageRenderer.RenderValidatedBitmap(
                        block,
                        screenshotPath,
                        MaximumSourceImagePixel)
                    : StepImageRenderer.RenderBitmapIfReadable(
                        block,
                        screenshotPath,
                        MaximumSourceImagePixel)
                : StepImageRenderer.RenderBitmap(
                    block,
                    sourceStream,
                    MaximumSourceImagePixel,
                    requirePng);
            // The default style returns the rendered bitmap as is. Otherwise the source is
            // disposed after composing, so only the composed result reaches the caller.
            if (source is null || style == ScreenshotReplyStyle.Default)
                return source;
            using (source)
                return ScreenshotReplyBackdrop.Compose(source, style, wallpaper, token);
        }, token).ConfigureAwait(false);
    }

    private async Task<SKBitmap?> LoadWallpaperAsync(
        Guid? image,
        CancellationToken token)
    {
        // A wallpaper is loaded only when the style names an image and a style directory is known.
        if (image is not { } imageId || _styleDirectory is null)
            return null;
        if (_openConfirmedArtwork is null)
        {
            return await ScreenshotReplyBackdrop.LoadBackgroundAsync(
                    _styleDirectory,
                    imageId,
                    token)
                .ConfigureAwait(false);
        }
        // The file path is the style directory plus the background file name for the image id. A
        // null stream from the opener yields no wallpaper.
        await using var wallpaper = await _openConfirmedArtwork(
                Path.Combine(
                    _styleDirectory,
                    ScreenshotReplyStyle.BackgroundFileName(imageId)),
                token)
            .ConfigureAwait(false);
        return wallpaper is null
            ? null
            : await ScreenshotReplyBackdrop.LoadBackgroundAsync(wallpaper, token)
                .ConfigureAwait(false);
    }

    /// <summary>
    /// The Notion export keeps only brand name, footer note and image quality. Accent, logo,
    /// watermark and PDF layout fall back to their defaults.
    /// </summary>
    public static ExportDocument ForNotion(ExportProject project)
    {
        ArgumentNullException.ThrowIfNull(project);
        var options = project.Options ?? new ProjectExportOptions();
        return new ExportDocument(project with
        {
            Options = new ProjectExportOptions
            {
                BrandName = options.BrandName,
                FooterNote = options.FooterNote,
                ImageQuality = options.ImageQuality,
            },
        }, ProjectExportFormat.Notion);
    }

    public ExportDocument(ExportProject project, ProjectExportFormat format)
    {
        ArgumentNullException.ThrowIfNull(project);
        // The entitlement is checked before any project data is copied, so an unlicensed format
        // throws without side effects.
        if (!ExportEntitlementPolicy.Allows(project.Entitlement, format))
            throw new ExportLicenseRequiredException(format);
        project.RequireCurrentEntitlement();
        Manifest = project.Manifest;
        ScreenshotPaths = project.ScreenshotPaths;
        _styles = project.ScreenshotStyles;
        _styleDirectory = project.ScreenshotStyleDirectory;
        _openConfirmedArtwork = project.OpenConfirmedArtwork;
        var options = project.Options ?? new ProjectExportOptions();
        // Standard quality caps source images at 900 pixels and High at 1600. Any other value
        // throws.
        MaximumSourceImagePixel = options.ImageQuality switch
        {
            ProjectImageQuality.Standard => 900,
            ProjectImageQuality.High => 1600,
            _ => throw new InvalidDataException("The export image quality is unsupported."),
        };
        // Without branding rights, the options reset to defaults except image quality. Normalized,
        // with its accent and logo validation, runs only when branding is allowed.
        Options = ExportEntitlementPolicy.AllowsBranding(project.Entitlement)
            ? options.Normalized()
            : new ProjectExportOptions { ImageQuality = options.ImageQuality };
        var blocks = new List<ExportBlock>();
        var captured = 0;
        IEnumerable<CaptureStep> steps = ExportEntitlementPolicy.PermittedBlocks(
            project.Entitlement,
            project.Manifest.Steps);
        // The Where filter keeps the manifest order and only narrows the steps. Ids that are not
        // among the permitted steps are ignored.
        if (project.StepIds is { } selected)
            steps = steps.Where(step => selected.Contains(step.Id));
        foreach (var step in steps)
        {
            var annotations = AnnotationParser.Parse(step.Annotations, step.Id);
            // A single redaction still awaiting privacy review aborts the whole export.
            if (annotations.Any(annotation =>
                annotation.Kind == RenderedAnnotationKind.Redaction
                && annotation.RequiresPrivacyReview))
            {
                throw new InvalidDataException(
                    $"Step {step.Id} has a redaction that still requires privacy review.");
            }
            // Only captured steps advance the counter. For captured, uncaptured and captured
            // steps, the ordinals are 1, null and 2, and StepCount ends at 2.
            var ordinal = ExportEntitlementPolicy.IsCaptured(step)
                ? ++captured
                : (int?)null;
            blocks.Add(new ExportBlock(step, ordinal, annotations));
        }
        Blocks = blocks;
        StepCount = captured;
        Metadata = DocumentExportMetadata.From(project, captured);
        // This runs after Metadata is built. It rejects the export when entitlement or selection
        // leaves no step at all.
        if (Blocks.Count == 0) throw new InvalidDataException("The project has no exportable content.");
    }
}
