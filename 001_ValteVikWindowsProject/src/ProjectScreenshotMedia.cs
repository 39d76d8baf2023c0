/*
 * Prepares project screenshot media and step data for packaging and editing. ProjectPngFiles
 * writes a PNG stream to a new file only after its leading bytes match the signature, and it
 * refuses image folders that are links. ProjectScreenshotCapture checks a captured PNG against the
 * region it claims to cover and builds a screenshot step for it. ProjectScreenshotRotation checks
 * a turned image's size and remaps the step's points, frames and annotations to match.
 * ProjectScreenshotStyleMedia reads the per-step style file to list the background images it
 * needs, and stages a style copy for a duplicated step as a swap that can be undone;
 * ProjectStepInspector derives display facts for one step.
 */
using System.Text.Json;
using ValteVik.Contracts;
using ValteVik.Intelligence;
using ValteVik.Windows.Storage;

namespace ValteVik.Windows.Project;

/// <summary>
/// Thrown when a package source, meaning the project or a file it references, differs from what was
/// read earlier; it derives from IOException, so IOException handlers also catch it.
/// </summary>
public sealed class ProjectPackageSourceChangedException : IOException
{
    public ProjectPackageSourceChangedException() : base("The project or a referenced file changed.") { }
}

/// <summary>
/// Same as the source variant, but for the chosen output location; it is also an IOException.
/// </summary>
public sealed class ProjectPackageDestinationChangedException : IOException
{
    public ProjectPackageDestinationChangedException() : base("The selected project package destination changed.") { }
}

internal static class ProjectPngFiles
{
    private static readonly byte[] Signature = [137, 80, 78, 71, 13, 10, 26, 10];

    /// <summary>
    /// The signature is read with ReadExactlyAsync, so a stream shorter than eight bytes fails
    /// before any file is created. FileMode.CreateNew makes an existing path an error rather than
    /// overwriting it. The final Flush(true) asks the OS to flush the data to disk, not just into
    /// its buffers.
    /// </summary>
    internal static async Task WriteNewAsync(string path, Stream png, CancellationToken token)
    {
        byte[] signature = new byte[Signature.Length];
        await png.ReadExactlyAsync(signature, token).ConfigureAwait(false);
        if (!signature.AsSpan().SequenceEqual(Signature))
            throw new InvalidDataException("The prepared frame must be a PNG.");
        await using FileStream file = new(path, FileMode.CreateNew, FileAccess.Write, FileShare.None, 81920, true);
        await file.WriteAsync(signature, token).ConfigureAwait(false);
        await png.CopyToAsync(file, token).ConfigureAwait(false);
        // The file holds at least the signature at this point, so a length equal to it means the
        // stream had nothing after those bytes.
        if (file.Length <= Signature.Length) throw new InvalidDataException("The prepared PNG is empty.");
        await file.FlushAsync(token).ConfigureAwait(false);
        file.Flush(true);
    }

    internal static DirectoryInfo EnsureLocalDirectory(string path)
    {
        DirectoryInfo directory = new(path);
        // LinkTarget catches symbolic links and the attribute check catches other reparse points;
        // both are checked before Create, which does nothing for an existing folder.
        if (directory.LinkTarget is not null
            || (directory.Exists && directory.Attributes.HasFlag(FileAttributes.ReparsePoint)))
        {
            throw new IOException("The project image directory must be local.");
        }
        directory.Create();
        return directory;
    }
}

internal static class ProjectScreenshotCapture
{
    /// <summary>
    /// Each bound uses a ulong product, so a large width times a large height cannot overflow uint.
    /// The pixel count times four must fit the decoded-size limit. Width must equal region.Width
    /// exactly, so a fractional region width always fails. For scrolling captures the region height
    /// is only a minimum of at least 32, and the image may be taller up to the scrolling limits;
    /// otherwise the heights must match exactly.
    /// </summary>
    internal static LogicalRect Validate(ReadOnlyMemory<byte> png, LogicalRect region,
        bool isScrolling)
    {
        if (!double.IsFinite(region.X) || !double.IsFinite(region.Y)
            || png.Length > ProjectPackageLimits.StrictCapturedImageMaximumBytes
            || !BrandLogoPng.TryReadDimensions(png.Span, out uint width, out uint height)
            || (ulong)width * height
            > ProjectPackageLimits.StrictCapturedDecodedImageMaximumBytes / 4
            || width != region.Width
            || (isScrolling
                ? !double.IsFinite(region.Height) || region.Height < 32 || height < region.Height
                || height > ProjectPackageLimits.ScreenshotMaximumLogicalHeight
                || (ulong)width * height
                > ProjectPackageLimits.RecordingFrameMaximumDecodedBytes / 4
                : height != region.Height))
        {
            throw new InvalidDataException("The screenshot does not match its captured region.");
        }
        // Replaces the region height with the image height. For a scrolling capture with a region
        // 600 high and a 2400-pixel image, the returned region is 2400 high.
        return region with { Height = height };
    }

    /// <summary>
    /// Builds a screenshot step with an empty target and no annotations. Scale is 1, so the region
    /// is used as both logical and pixel size.
    /// </summary>
    internal static CaptureStep CreateStep(Guid id, string filename, LogicalRect region,
        DateTimeOffset capturedAt, string title) => new()
    {
        Id = id, Kind = ActionKind.Screenshot, Target = new ActionTarget { AncestryLabels = [] },
        CapturedAt = capturedAt, ScreenshotFile = filename, DisplayID = 0, DisplayFrame = region,
        ScaleFactor = 1, Title = title, Caption = string.Empty, IsSkipped = false,
        IsOutcomeUnchangedConfirmed = false, IsFramed = false, FramingTightness = 3,
        ShowsClickHighlight = false, Annotations = [],
    };
}

internal static class ProjectScreenshotRotation
{
    internal static void ValidateOutput(byte[] png, int width, int height)
    {
        if (width <= 0 || height <= 0)
            throw new InvalidDataException("The source screenshot has invalid dimensions.");
        // width and height are the source size. The rotated PNG must be height wide and width
        // tall, so the region passes them swapped.
        ProjectScreenshotCapture.Validate(png, new LogicalRect(0, 0, height, width), false);
    }

    /// <summary>
    /// width and height are the source image's pixel size. Points in display-frame space are
    /// rotated relative to origin and divided by scale. The scale is floored at .01 so a zero or
    /// negative factor cannot divide by zero. The crop and highlight point are in image pixels and
    /// use the pixel width. Both point helpers use the same quarter turn, which moves the source's
    /// top-right corner to the new top-left.
    /// </summary>
    internal static CaptureStep Apply(CaptureStep step, string filename, int width, int height)
    {
        LogicalRect origin = step.DisplayFrame;
        double scale = Math.Max(step.ScaleFactor, .01);
        LogicalPoint? Point(LogicalPoint? value) => value is LogicalPoint p
            ? new LogicalPoint(origin.X + p.Y - origin.Y, origin.Y + width / scale - (p.X - origin.X))
            : null;
        LogicalRect Rect(LogicalRect rect, double sourceWidth) => new(
            rect.Y, sourceWidth - rect.X - rect.Width, rect.Height, rect.Width);
        // The display frame keeps its origin but swaps its width and height. A missing crop,
        // highlight point, action point, drag end or element frame stays null.
        CaptureStep result = step with
        {
            ScreenshotFile = filename,
            DisplayFrame = origin with { Width = height / scale, Height = width / scale },
            CustomCrop = step.CustomCrop is LogicalRect crop ? Rect(crop, width) : null,
            ClickHighlightPoint = step.ClickHighlightPoint is LogicalPoint highlight
                ? ProjectScreenshotRotation.Point(highlight, width) : null,
            ActionPoint = Point(step.ActionPoint),
            DragEndPoint = Point(step.DragEndPoint),
            Target = step.Target with
            {
                ElementFrame = step.Target.ElementFrame is LogicalRect f
                    ? new LogicalRect(origin.X + f.Y - origin.Y,
                        origin.Y + width / scale - (f.X - origin.X) - f.Width, f.Height, f.Width)
                    : null,
            },
            Annotations = step.Annotations.Select(mark =>
                mark.Kind == AnnotationKind.Arrow ? mark with
                {
                    Start = ProjectScreenshotRotation.Point(mark.Start, width),
                    End = ProjectScreenshotRotation.Point(mark.End, width),
                } : mark with
                {
                    Start = new LogicalPoint(
                        Math.Clamp(ProjectScreenshotRotation.Point(new LogicalPoint(
                            (mark.Start.X + mark.End.X) / 2, (mark.Start.Y + mark.End.Y) / 2), width).X
                            - Math.Min(Math.Abs(mark.End.X - mark.Start.X), height) / 2,
                            0, height - Math.Min(Math.Abs(mark.End.X - mark.Start.X), height)),
                        Math.Clamp(ProjectScreenshotRotation.Point(new LogicalPoint(
                            (mark.Start.X + mark.End.X) / 2, (mark.Start.Y + mark.End.Y) / 2), width).Y
                            - Math.Min(Math.Abs(mark.End.Y - mark.Start.Y), width) / 2,
                            0, width - Math.Min(Math.Abs(mark.End.Y - mark.Start.Y), width))),
                    End = new LogicalPoint(
                        Math.Clamp(ProjectScreenshotRotation.Point(new LogicalPoint(
                            (mark.Start.X + mark.End.X) / 2, (mark.Start.Y + mark.End.Y) / 2), width).X
                            - Math.Min(Math.Abs(mark.End.X - mark.Start.X), height) / 2,
                            0, height - Math.Min(Math.Abs(mark.End.X - mark.Start.X), height))
                        + Math.Min(Math.Abs(mark.End.X - mark.Start.X), height),
                        Math.Clamp(ProjectScreenshotRotation.Point(new LogicalPoint(
                            (mark.Start.X + mark.End.X) / 2, (mark.Start.Y + mark.End.Y) / 2), width).Y
                            - Math.Min(Math.Abs(mark.End.Y - mark.Start.Y), width) / 2,
                            0, width - Math.Min(Math.Abs(mark.End.Y - mark.Start.Y), width))
                        + Math.Min(Math.Abs(mark.End.Y - mark.Start.Y), width)),
                }).ToList(),
        };
        // The rotated step goes through the same annotation check as other edits before it is
        // returned.
        ProjectAnnotations.Validate(result);
        return result;
    }

    /// <summary>
    /// Maps (x, y) to (y, sourceWidth − x). With a source 100 wide, (100,0) becomes (0,0) and (0,0)
    /// becomes (0,100).
    /// </summary>
    internal static LogicalPoint Point(LogicalPoint point, double sourceWidth)
        => new(point.Y, sourceWidth - point.X);

    /// <summary>
    /// The rectangle's width and height swap, and its new Y comes from the edge that was on the
    /// right, at x + width.
    /// </summary>
    internal static LogicalRect Rect(LogicalRect rect, double sourceWidth)
        => new(rect.Y, sourceWidth - rect.X - rect.Width, rect.Height, rect.Width);
}

internal static class ProjectScreenshotStyleMedia
{
    private const string StyleFile = "reply-style.json";
    private const int MaximumStyleBytes = 4 * 1024 * 1024;

    /// <summary>
    /// A missing style file adds nothing. Otherwise the style file itself is always listed, along
    /// with one background PNG per matching style that names an image ID. The ordinal sorted set
    /// collapses repeated IDs and gives a stable order.
    /// </summary>
    public static IReadOnlyList<string> ReferencedFiles(
        SessionManifest manifest, string projectDirectory)
    {
        string file = Path.Combine(projectDirectory, StyleFile);
        if (!Path.Exists(file)) return Array.Empty<string>();
        ProjectPackageExporter.ValidateSourceFile(file);
        using FileStream stream = File.OpenRead(file);
        using JsonDocument document = JsonDocument.Parse(stream);
        HashSet<Guid> steps = manifest.Steps.Select(step => step.Id).ToHashSet();
        SortedSet<string> names = new(StringComparer.Ordinal) { StyleFile };
        foreach (JsonElement style in StylesForSteps(document.RootElement, steps))
        {
            if (!style.TryGetProperty("background", out JsonElement background)
                || background.ValueKind != JsonValueKind.Object)
            {
                throw new InvalidDataException("A screenshot style has an invalid background.");
            }
            if (background.TryGetProperty("image", out JsonElement image))
            {
                if (image.ValueKind != JsonValueKind.Object
                    || !image.TryGetProperty("_0", out JsonElement value)
                    || value.ValueKind != JsonValueKind.String
                    || !value.TryGetGuid(out Guid id))
                {
                    throw new InvalidDataException("A screenshot style has an invalid background image ID.");
                }
                // The file name uses the ID in hyphenated uppercase form, so the letter case
                // matches however the ID was written in the JSON.
                names.Add("background-" + id.ToString("D").ToUpperInvariant() + ".png");
            }
        }
        return names.ToArray();
    }

    internal static StyleCopy? PrepareCopy(string projectDirectory, Guid sourceStep, Guid newStep)
    {
        FileInfo file = new(Path.Combine(projectDirectory, StyleFile));
        // A missing path that is still a link is not treated as absent. It goes on to
        // ValidateLocalFile instead.
        if (!file.Exists && file.LinkTarget is null) return null;
        ScreenshotReplyStyle.ValidateLocalFile(file);
        byte[] originalBytes;
        using (FileStream source = file.Open(
                FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Delete))
        {
            if (source.Length > MaximumStyleBytes)
                throw new InvalidDataException("The screenshot style file is too large.");
            // The original bytes are kept so Publish can confirm the file is unchanged before
            // swapping, and Rollback can restore it.
            originalBytes = new byte[(int)source.Length];
            source.ReadExactly(originalBytes);
        }
        using JsonDocument document = JsonDocument.Parse(originalBytes);
        JsonElement root = document.RootElement;
        // A single-object style applies to every step, so a duplicate needs no entry of its own.
        if (root.ValueKind == JsonValueKind.Object && root.TryGetProperty("background", out _))
            return null;
        JsonElement sourceStyle = StylesForSteps(root, [sourceStep]).FirstOrDefault();
        // FirstOrDefault yields a default JsonElement when the source step has no style. Its kind
        // is Undefined, so the method returns null.
        if (sourceStyle.ValueKind == default) return null;
        List<JsonElement> updated = root.EnumerateArray().ToList();
        // A new ID and style pair is appended to the flat array. The style element is serialized
        // here, before the JsonDocument that owns it is disposed at the end of the method.
        updated.Add(JsonSerializer.SerializeToElement(newStep.ToString("D").ToUpperInvariant()));
        updated.Add(sourceStyle);
        byte[] updatedBytes = JsonSerializer.SerializeToUtf8Bytes(updated);
        if (updatedBytes.Length > MaximumStyleBytes)
            throw new InvalidDataException("The screenshot style file is too large.");
        return new StyleCopy(file.FullName, originalBytes, updatedBytes);
    }

    /// <summary>
    /// Accepts two shapes. One is a single object with a background, returned once if any step is
    /// asked for. The other is a flat array alternating a step-ID string and a style object. An odd
    /// length, a key that is not an ID or a value that is not an object throws, even when that pair
    /// matches no requested step. A step that appears twice yields both of its styles.
    /// </summary>
    private static IEnumerable<JsonElement> StylesForSteps(JsonElement root, HashSet<Guid> steps)
    {
        if (root.ValueKind == JsonValueKind.Object && root.TryGetProperty("background", out _))
        {
            if (steps.Count > 0) yield return root;
            yield break;
        }
        if (root.ValueKind != JsonValueKind.Array || root.GetArrayLength() % 2 != 0)
            throw new InvalidDataException("The screenshot style file has an invalid format.");
        for (int index = 0; index < root.GetArrayLength(); index += 2)
        {
            JsonElement key = root[index];
            JsonElement value = root[index + 1];
            if (key.ValueKind != JsonValueKind.String || !key.TryGetGuid(out Guid id)
                || value.ValueKind != JsonValueKind.Object)
            {
                throw new InvalidDataException("A screenshot style has an invalid step ID or value.");
            }
            if (steps.Contains(id)) yield return value;
        }
    }

    internal sealed class StyleCopy(string path, byte[] original, byte[] updated)
    {
        private bool _published;

        /// <summary>
        /// Publish swaps in the updated bytes only while the file still holds the original.
        /// Rollback swaps back only while it still holds the update, and it ignores the I/O, access
        /// and data errors that TryReplace can raise.
        /// </summary>
        internal void Publish(CancellationToken token)
        {
            if (!TryReplace(updated, original, token))
                throw new IOException("The screenshot style changed before copying the step.");
            _published = true;
        }

        internal void Rollback()
        {
            if (!_published) return;
            try { TryReplace(original, updated, CancellationToken.None); }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
            catch (InvalidDataException) { }
        }

        /// <summary>
        /// Checks the length first, so a file of a different size is never read.
        /// </summary>
        private bool HasContents(byte[] expected)
        {
            FileInfo file = new(path);
            ScreenshotReplyStyle.ValidateLocalFile(file);
            if (!file.Exists) return false;
            using FileStream stream = file.Open(
                FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Delete);
            if (stream.Length != expected.Length) return false;
            byte[] actual = new byte[expected.Length];
            stream.ReadExactly(actual);
            return actual.AsSpan().SequenceEqual(expected);
        }

        private bool TryReplace(byte[] bytes, byte[] expected, CancellationToken token)
        {
            // The temporary file sits in the same folder as the target, so File.Move is a rename
            // there. The finally block removes it whenever the move did not happen: on a mismatch,
            // on cancellation or on an error.
            string temporary = Path.Combine(
                Path.GetDirectoryName(path)!, $".duplicate-style-{Guid.NewGuid():N}.saving");
            try
            {
                using (FileStream output = new(temporary, FileMode.CreateNew, FileAccess.Write,
                    FileShare.None))
                {
                    output.Write(bytes);
                    output.Flush(true);
                }
                token.ThrowIfCancellationRequested();
                // The current contents are checked after the temporary file is written and just
                // before the move. A file that differs from the expected bytes leaves the target
                // untouched.
                if (!HasContents(expected)) return false;
                token.ThrowIfCancellationRequested();
                File.Move(temporary, path, true);
                return true;
            }
            finally
            {
                if (File.Exists(temporary)) File.Delete(temporary);
            }
        }
    }
}

/// <summary>
/// Number is the step's position among captured steps only, or null if the step is not captured.
/// </summary>
public sealed record ProjectStepInspector(CaptureStep Step, int? Number, string? RelatedStepTitle)
{
    public bool IsCaptured => Number.HasValue;

    /// <summary>
    /// Uses the target's role description when present, otherwise the raw role.
    /// </summary>
    public string? Control => Step.Target.RoleDescription ?? Step.Target.Role;

    public int? ConfidencePercent
    {
        get
        {
            StepIntelligence? intelligence = Step.Intelligence;
            if (intelligence is null || !double.IsFinite(intelligence.Confidence)) return null;
            // Confidence is clamped to 0–1 before scaling, and midpoints round away from zero, so
            // 0.125 shows as 13 and 1.7 shows as 100. A NaN or infinite value gives null.
            return (int)Math.Round(Math.Clamp(intelligence.Confidence, 0, 1) * 100,
                MidpointRounding.AwayFromZero);
        }
    }

    /// <summary>
    /// Counts captured steps in list order up to and including the requested one. For example, a
    /// step that is the third captured step but fifth overall gets Number 3. The related title is
    /// looked up only for captured steps and is null when no step has the related ID. The method
    /// returns null if stepId is not in the list.
    /// </summary>
    public static ProjectStepInspector? Create(IReadOnlyList<CaptureStep> steps, Guid stepId)
    {
        int number = 0;
        foreach (CaptureStep step in steps)
        {
            bool captured = RecordingFrameSteps.IsCaptured(step);
            if (captured) number++;
            if (step.Id != stepId) continue;
            string? relatedTitle = captured
                && step.Intelligence?.FlowRelation?.RelatedStepID is Guid related
                ? steps.FirstOrDefault(candidate => candidate.Id == related)?.Title
                : null;
            return new ProjectStepInspector(step, captured ? number : null, relatedTitle);
        }
        return null;
    }

    /// <summary>
    /// Applies only to author-sourced intelligence. Each key matches a reason text in one of three
    /// fixed wordings, and any other text gives null.
    /// </summary>
    public static string? RecordingEditReasonKey(StepIntelligence intelligence)
    {
        if (intelligence.Source != IntelligenceSource.Author) return null;
        return intelligence.Reason switch
        {
            "The author added this step from a recording frame."
                or "作成者が収録フレームからこのステップを追加しました。"
                or "作者从录屏帧补建此步骤。" => "RecordingFrameStepAuthorReason",
            "The author replaced the step screenshot with a recording frame."
                or "作成者が収録フレームでステップ画像を置換しました。"
                or "作者使用录屏帧替换了步骤截图。" => "RecordingFrameStepReplaceReason",
            _ => null,
        };
    }
}
