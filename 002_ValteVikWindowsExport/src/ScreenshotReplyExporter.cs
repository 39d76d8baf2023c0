/*
 * Turns a project's capture steps into one image and delivers it as a published file, PNG bytes, a
 * share attachment or a Notion artifact. The image is either a single styled screenshot or a
 * vertical stack of captioned screenshots on a light gray background. Public entry points pick
 * steps through SelectShots, and RenderBitmapAsync then chooses between the single-image path and
 * DrawReplyAsync. Entitlement is read through a delegate and checked again before rendering, after
 * rendering or encoding, and inside the publication callbacks, so a change during the async work
 * ends in ExportEntitlementChangedException. When validation fails after PNG bytes exist, the
 * buffer is zeroed before the exception is rethrown.
 */
using ValteVik.Contracts;
using ValteVik.Windows.Project;
using SkiaSharp;
using System.IO;
using System.Security.Cryptography;

namespace ValteVik.Windows.Export;

/// <summary>Vertically combines every current screenshot into one single-use reply image.</summary>
public static class ScreenshotReplyExporter
{
    /// <summary>
    /// Margin pads every edge and is the badge's left edge; StepGap separates consecutive rows;
    /// HeaderGap separates each header from its image and the badge from the caption.
    /// </summary>
    const int Margin = 24, StepGap = 32, HeaderGap = 14;
    const int MaximumWidth = 1440;
    /// <summary>
    /// Both the early row-count estimate and the per-row height check throw once the total reaches
    /// this value, so the final height stays below it.
    /// </summary>
    const int MaximumHeight = 12_000;

    private sealed record Shot(CaptureStep Step, string Source, ScreenshotReplyStyle Style);
    /// <summary>
    /// Ratio is the composition's height divided by its width; HeaderHeight is the taller of the
    /// badge and the wrapped caption.
    /// </summary>
    private sealed record Row(Shot Shot, double Ratio, ScreenshotReplyCaption.Layout Caption, int HeaderHeight);

    public static Task SavePngAsync(OpenedProject project, Guid? selectedStep, string destination, Func<ExportEntitlement> currentEntitlement, CancellationToken token = default)
        => SaveAsync(project, selectedStep, destination, ScreenshotReplyFormat.Png, currentEntitlement, token);

    public static Task SaveAsync(OpenedProject project, Guid? selectedStep, string destination, ScreenshotReplyFormat format,
        Func<ExportEntitlement> currentEntitlement, CancellationToken token = default,
        Func<SKBitmap, string, CancellationToken, Task>? writeTiff = null, Action? validatePublication = null,
        Func<string, CancellationToken, Task<FileStream>>? openSource = null)
        => SaveImageAsync(project, selectedStep, destination, format, currentEntitlement, token, writeTiff, includeCaption: true,
            validatePublication, openSource);

    /// <summary>Renders exactly one step image without the combined reply header.</summary>
    public static Task SaveStepScreenshotAsync(OpenedProject project, Guid stepId, string destination, ScreenshotReplyFormat format,
        Func<ExportEntitlement> currentEntitlement, CancellationToken token = default,
        Func<SKBitmap, string, CancellationToken, Task>? writeTiff = null, Action? validatePublication = null,
        Func<string, CancellationToken, Task<FileStream>>? openSource = null)
        => SaveImageAsync(project, stepId, destination, format, currentEntitlement, token, writeTiff, includeCaption: false,
            validatePublication, openSource);

    /// <summary>
    /// Shared by both save entry points. Destination checks and step selection finish before any
    /// source image is opened.
    /// </summary>
    private static async Task SaveImageAsync(OpenedProject project, Guid? selectedStep, string destination,
        ScreenshotReplyFormat format, Func<ExportEntitlement> currentEntitlement, CancellationToken token,
        Func<SKBitmap, string, CancellationToken, Task>? writeTiff, bool includeCaption, Action? validatePublication,
        Func<string, CancellationToken, Task<FileStream>>? openSource)
    {
        // The destination is normalized to an absolute path so that SameFile can compare it with
        // the project's input paths.
        var fullPath = Path.GetFullPath(destination);
        var actual = Path.GetExtension(fullPath);
        var expected = ScreenshotReplyFormats.FileExtension(format);
        // The extension must match the format's own extension, ignoring case, and Jpeg also
        // accepts ".jpeg" and Tiff ".tif"; "reply.JPEG" with Jpeg passes, while "reply.png" with
        // Jpeg throws.
        if (!actual.Equals(expected, StringComparison.OrdinalIgnoreCase)
            && !(format == ScreenshotReplyFormat.Jpeg && actual.Equals(".jpeg", StringComparison.OrdinalIgnoreCase))
            && !(format == ScreenshotReplyFormat.Tiff && actual.Equals(".tif", StringComparison.OrdinalIgnoreCase)))
            throw new InvalidDataException($"Choose a separate {ScreenshotReplyFormats.Title(format)} destination.");
        // Refuses a destination that resolves to any screenshot source or any style background
        // image, so an export cannot overwrite the project's inputs.
        if (project.ScreenshotPaths.Values.Any(path => SameFile(path, fullPath))
            || project.ScreenshotStyles.Values.Any(style => style.Image is { } reference
                && SameFile(Path.Combine(project.ProjectDirectory, ScreenshotReplyStyle.BackgroundFileName(reference)), fullPath)))
            throw new InvalidDataException($"Choose a separate {ScreenshotReplyFormats.Title(format)} destination.");
        var shots = SelectShots(project, selectedStep);
        // Unsupported formats are rejected before source images are read.
        // Paid formats are checked again at the publication boundary.
        RequireCurrentAccess(shots.Count, currentEntitlement, format);
        // The first callback renders and writes into the staging path the publisher supplies. The
        // second callback runs the caller's validatePublication and then checks entitlement once
        // more.
        await ExportPublisher.PublishFileAsync(fullPath, async (staging, cancellation) =>
        {
            // The bitmap is disposed when the staging callback ends, whether writing succeeds or
            // throws.
            using var image = await RenderBitmapAsync(project, shots, currentEntitlement, format, cancellation,
                includeCaption, openSource).ConfigureAwait(false);
            // Rendering is awaited, so entitlement is read again before any bytes are written.
            RequireCurrentAccess(shots.Count, currentEntitlement, format);
            await ScreenshotReplyFormats.WriteAsync(format, image, staging, writeTiff, cancellation).ConfigureAwait(false);
        }, () =>
        {
            validatePublication?.Invoke();
            RequireCurrentAccess(shots.Count, currentEntitlement, format);
        }, token).ConfigureAwait(false);
    }

    /// <summary>
    /// A null selectedStep selects every step in the manifest.
    /// </summary>
    public static Task<byte[]> RenderPngAsync(OpenedProject project, Guid? selectedStep,
        Func<ExportEntitlement> currentEntitlement, CancellationToken token = default,
        Func<string, CancellationToken, Task<FileStream>>? openSource = null)
        => RenderPngAsync(project, SelectShots(project, selectedStep), currentEntitlement, token, openSource: openSource);

    /// <summary>Renders one screenshot without the combined reply header.</summary>
    public static Task<byte[]> RenderStepScreenshotPngAsync(OpenedProject project, Guid stepId,
        Func<ExportEntitlement> currentEntitlement, CancellationToken token = default,
        Func<string, CancellationToken, Task<FileStream>>? openSource = null)
        => RenderPngAsync(project, SelectShots(project, stepId), currentEntitlement, token, includeCaption: false, openSource);

    /// <summary>Validates the source and access, and builds one private share copy.</summary>
    public static async Task<ScreenshotReplyShareAttachment> PrepareShareAsync(OpenedProject project, Guid? selectedStep,
        Func<ExportEntitlement> currentEntitlement, CancellationToken token = default,
        Action? validateSource = null, Action? validateContents = null,
        Func<string, CancellationToken, Task<FileStream>>? openSource = null)
    {
        // The caller's source check runs before selection and again after rendering, so the source
        // is validated at both ends of the async render.
        validateSource?.Invoke();
        var shots = SelectShots(project, selectedStep);
        var png = await RenderPngAsync(project, shots, currentEntitlement, token, openSource: openSource).ConfigureAwait(false);
        try
        {
            validateSource?.Invoke();
            validateContents?.Invoke();
            // Entitlement can change while rendering; check it again before
            // creating the attachment.
            RequireCurrentAccess(shots.Count, currentEntitlement);
            // The step count, entitlement delegate, token and validators are passed on to the
            // attachment along with the bytes.
            return new ScreenshotReplyShareAttachment(png, shots.Count, currentEntitlement, token, validateSource,
                validateContents);
        }
        catch
        {
            // Clears the rendered image from memory when a validator or the entitlement check
            // throws; the bare throw keeps the original exception.
            CryptographicOperations.ZeroMemory(png);
            throw;
        }
    }

    /// <summary>Builds one guarded screenshot artifact for a Notion upload destination.</summary>
    public static async Task<ScreenshotReplyNotionArtifact> PrepareNotionAsync(OpenedProject project,
        Func<ExportEntitlement> currentEntitlement, CancellationToken token = default, Action? validateSource = null,
        Action? validateTransfer = null, Func<string, CancellationToken, Task<FileStream>>? openSource = null)
    {
        // Unlike sharing, Notion always demands paid access, whatever the step count or format.
        token.ThrowIfCancellationRequested();
        RequirePaidAccess(currentEntitlement);
        validateSource?.Invoke();
        // The cast picks the overload that takes a step id, which here selects every step; a bare
        // null would match both RenderPngAsync overloads.
        var png = await RenderPngAsync(project, (Guid?)null, currentEntitlement, token, openSource: openSource).ConfigureAwait(false);
        try
        {
            token.ThrowIfCancellationRequested();
            RequirePaidAccess(currentEntitlement);
            validateSource?.Invoke();
            return new ScreenshotReplyNotionArtifact(project.Manifest.Id, project.Manifest.Name, png, currentEntitlement,
                token, validateSource, validateTransfer);
        }
        catch { CryptographicOperations.ZeroMemory(png); throw; }
    }

    /// <summary>
    /// Encodes at quality 100, then checks cancellation and entitlement after encoding so that late
    /// changes still stop the bytes from being returned.
    /// </summary>
    private static async Task<byte[]> RenderPngAsync(OpenedProject project, IReadOnlyList<CaptureStep> shots,
        Func<ExportEntitlement> currentEntitlement, CancellationToken token, bool includeCaption = true,
        Func<string, CancellationToken, Task<FileStream>>? openSource = null)
    {
        using var bitmap = await RenderBitmapAsync(project, shots, currentEntitlement,
            ScreenshotReplyFormat.Png, token, includeCaption, openSource).ConfigureAwait(false);
        var bytes = ScreenshotReplyFormats.EncodeImage(bitmap, SKEncodedImageFormat.Png, quality: 100);
        token.ThrowIfCancellationRequested();
        RequireCurrentAccess(shots.Count, currentEntitlement);
        return bytes;
    }

    /// <summary>Re-reads entitlement immediately before painting, encoding, and output publication.</summary>
    public static void RequireCurrentAccess(int screenshotCount, Func<ExportEntitlement> currentEntitlement,
        ScreenshotReplyFormat format = ScreenshotReplyFormat.Png)
    {
        // Paid access is demanded only when the format and screenshot count call for it; otherwise
        // this returns without reading entitlement.
        if (ScreenshotReplyFormats.RequiresPaidAccess(format, screenshotCount)) RequirePaidAccess(currentEntitlement);
    }

    internal static void RequirePaidAccess(Func<ExportEntitlement> currentEntitlement)
    {
        // The delegate is invoked on every call, so each check sees the latest entitlement rather
        // than a cached value.
        if (!ExportEntitlementPolicy.AllowsScreenshotProFeatures(currentEntitlement()))
            throw new ExportEntitlementChangedException();
    }

    private static async Task<SKBitmap> RenderBitmapAsync(OpenedProject project,
        IReadOnlyList<CaptureStep> steps, Func<ExportEntitlement> currentEntitlement,
        ScreenshotReplyFormat format, CancellationToken token, bool includeCaption = true,
        Func<string, CancellationToken, Task<FileStream>>? openSource = null)
    {
        RequireCurrentAccess(steps.Count, currentEntitlement, format);
        token.ThrowIfCancellationRequested();
        // A single annotation still awaiting privacy review on any selected step blocks the whole
        // image.
        if (steps.Any(step => step.Annotations.Any(mark => mark.RequiresPrivacyReview)))
            throw new InvalidDataException("Review all screenshot redactions before sharing.");
        // ToArray resolves every path before drawing begins, so a missing screenshot throws before
        // any source is read.
        var shots = steps.Select(step => new Shot(step,
            project.ScreenshotPaths.GetValueOrDefault(step.Id) ?? throw new InvalidDataException("A reply screenshot is missing."),
            project.ScreenshotStyle(step.Id))).ToArray();
        // One shot with no caption to show skips the reply layout and is rendered styled at its
        // own size. One shot with a nonblank caption still goes through DrawReplyAsync,
        // unnumbered.
        if (shots.Length == 1 && (!includeCaption || string.IsNullOrWhiteSpace(shots[0].Step.Caption)))
        {
            var single = await ScreenshotPngExporter.RenderStyledAsync(shots[0].Source, shots[0].Step,
                shots[0].Style, project.ProjectDirectory, true, token: token, openSource: openSource).ConfigureAwait(false);
            // The styled PNG is decoded back to a bitmap so both paths return the same type.
            return SKBitmap.Decode(single.Bytes) ?? throw new InvalidDataException("Unable to decode the screenshot.");
        }
        return await DrawReplyAsync(shots, project.ProjectDirectory, project.Manifest.SourceLanguage, token, openSource).ConfigureAwait(false);
    }

    private static async Task<SKBitmap> DrawReplyAsync(Shot[] shots, string directory, string language, CancellationToken token,
        Func<string, CancellationToken, Task<FileStream>>? openSource)
    {
        // Only a reply with more than one screenshot gets step numbers.
        var numbered = shots.Length > 1;
        // Estimates at least 50 px per row, in long arithmetic, and applies only to numbered
        // replies. With these constants, 146 shots give 11988 and pass, while 147 give 12070 and
        // throw.
        if (Margin * 2L + StepGap * (shots.Length - 1) + 50L * shots.Length >= MaximumHeight
            && numbered)
            throw new InvalidDataException("Too many screenshots to fit in the reply.");
        var sizes = new (double Width, double Height)[shots.Length];
        // The first pass reads only source dimensions and crop bounds to size each styled
        // composition; no pixels are decoded yet.
        for (var index = 0; index < shots.Length; index++)
        {
            token.ThrowIfCancellationRequested();
            var shot = shots[index];
            if (!shot.Style.IsValid) throw new InvalidDataException("Unsupported screenshot style.");
            var source = await ScreenshotPngExporter.ReadSourceSizeAsync(shot.Source, token, openSource).ConfigureAwait(false);
            var crop = StepImageRenderer.SourceCropBounds(shot.Step, source.Width, source.Height);
            sizes[index] = ScreenshotReplyBackdrop.CompositionSize(shot.Style, crop.Width, crop.Height);
        }
        // The canvas is the widest composition plus both margins, clamped to 360–1440. A 2000 px
        // composition gives 2048, clamped to 1440, which leaves an image column of 1392.
        var width = Math.Clamp((int)Math.Ceiling(sizes.Max(size => size.Width)) + Margin * 2, MaximumWidth / 4, MaximumWidth);
        var imageWidth = width - Margin * 2;
        // Size text against the displayed width: a 3000 px original reduced into a
        // narrower frame otherwise makes its caption imperceptible.
        var fontSize = Math.Max(28, (int)Math.Round(width * 0.034, MidpointRounding.AwayFromZero));
        // With a font size of 49, the badge is 63.7, rounded to 64, and the caption width is 1392
        // − 64 − 14 = 1314.
        var badgeSize = numbered ? (int)Math.Round(fontSize * 1.3, MidpointRounding.AwayFromZero) : 0;
        var captionWidth = imageWidth - (numbered ? badgeSize + HeaderGap : 0);
        using var captions = new ScreenshotReplyCaption(fontSize, language);
        var rows = new Row[shots.Length];
        // Starts from the fixed parts: both margins, the gaps between rows and one HeaderGap per
        // row. Headers are added in the loop and images afterward.
        var height = Margin * 2 + StepGap * (shots.Length - 1) + HeaderGap * shots.Length;
        var ratioSum = 0d;
        for (var index = 0; index < shots.Length; index++)
        {
            token.ThrowIfCancellationRequested();
            var shot = shots[index];
            // The wrap is limited to the height still free, so one long caption cannot claim more
            // than what remains.
            var layout = captions.Wrap(shot.Step.Caption.Trim(), captionWidth, MaximumHeight - height);
            // A header is never shorter than the badge, so the badge fits even when a caption is
            // empty.
            var captionHeight = Math.Max(badgeSize, layout.Height);
            height += captionHeight;
            if (height >= MaximumHeight) throw new InvalidDataException("The screenshot reply exceeds the available height.");
            var ratio = sizes[index].Height / sizes[index].Width;
            ratioSum += ratio;
            rows[index] = new Row(shot, ratio, layout, captionHeight);
        }
        // All screenshots share one width, so one common scale keeps the stack within the height limit.
        imageWidth = Math.Min(imageWidth, (int)Math.Floor((MaximumHeight - height - shots.Length) / ratioSum));
        if (imageWidth < 1) throw new InvalidDataException("The screenshot reply exceeds the available height.");
        // The canvas keeps its full width even when the image column shrinks; left below centers
        // the narrower column.
        height = height + rows.Sum(row => ImageHeight(row, imageWidth));
        var image = new SKBitmap(width, height, false);
        try
        {
            using var canvas = new SKCanvas(image);
            canvas.Clear(new SKColor(245, 245, 245));
            var y = Margin;
            var left = (width - imageWidth) / 2;
            for (var index = 0; index < rows.Length; index++)
            {
                token.ThrowIfCancellationRequested();
                var row = rows[index];
                if (numbered)
                {
                    // The badge is vertically centered within the header row, at the left margin.
                    var badgeTop = y + (row.HeaderHeight - badgeSize) / 2f;
                    captions.DrawNumber(canvas, index + 1,
                        new SKRect(Margin, badgeTop, Margin + badgeSize, badgeTop + badgeSize));
                }
                var captionLeft = Margin + (numbered ? badgeSize + HeaderGap : 0);
                captions.Draw(canvas, row.Caption, new SKRect(captionLeft, y, captionLeft + captionWidth, y + row.HeaderHeight));
                y += row.HeaderHeight + HeaderGap;
                var rowHeight = ImageHeight(row, imageWidth);
                // Full pixels are rendered only now, one row at a time, and each decoded shot and
                // background is disposed at the end of its iteration.
                var png = await ScreenshotPngExporter.RenderAsync(row.Shot.Source, row.Shot.Step, true,
                    token, openSource: openSource).ConfigureAwait(false);
                using var shot = SKBitmap.Decode(png.Bytes) ?? throw new InvalidDataException("Unable to decode reply screenshot.");
                using var background = await ScreenshotReplyBackdrop.LoadBackgroundAsync(directory, row.Shot.Style.Image, token,
                    openSource).ConfigureAwait(false);
                ScreenshotReplyBackdrop.Draw(canvas, new SKRect(left, y, left + imageWidth, y + rowHeight),
                    shot, row.Shot.Style, background);
                y += rowHeight + StepGap;
            }
            canvas.Flush();
            token.ThrowIfCancellationRequested();
            return image;
        }
        catch
        {
            // On any failure, cancellation included, the partly drawn bitmap is released; on
            // success the caller owns it.
            image.Dispose();
            throw;
        }
    }

    /// <summary>
    /// Only the first argument is normalized here; callers pass a path that is already full as the
    /// second.
    /// </summary>
    private static bool SameFile(string path, string fullPath)
        => string.Equals(Path.GetFullPath(path), fullPath, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Rounds up and never returns less than 1 px, which ensures no screenshot's row gets zero
    /// height.
    /// </summary>
    private static int ImageHeight(Row row, int width) => Math.Max(1, (int)Math.Ceiling(width * row.Ratio));

    private static IReadOnlyList<CaptureStep> SelectShots(OpenedProject project, Guid? selectedStep)
    {
        // A selected id keeps only the matching steps, possibly none; without an id, all manifest
        // steps are used.
        IReadOnlyList<CaptureStep> steps = selectedStep is { } id
            ? project.Manifest.Steps.Where(step => step.Id == id).ToArray() : project.Manifest.Steps;
        // An unknown step id leaves no steps, so it surfaces here as the "no images" error.
        if (steps.Count == 0) throw new InvalidDataException("The screenshot reply contains no images.");
        return steps;
    }
}
