/*
 * Turns recorded capture steps into narrated tutorial beats, then schedules caption lines and the
 * recording windows to keep around them. It also sizes browser viewports and host windows. Beats
 * groups steps that fall close together in time and narrates the first and last step of each group
 * in the requested language. CreateDraft needs one speech duration per beat, in the same order,
 * and places non-overlapping captions plus merged time windows that also cover pointer presses.
 * The viewport and window types are separate geometry helpers: they parse custom sizes, check a
 * screenshot's device scale, fit a fixed viewport into an area, and scale a window to a work area.
 */
using System.Globalization;
using ValteVik.Contracts;

namespace ValteVik.Windows.Project;

public static class BrowserTutorialPlan
{
    /// <summary>
    /// Shortest clip duration either method accepts, and the shortest window CreateDraft keeps, in
    /// the same units as RecordingTime.
    /// </summary>
    private const double MinimumClipDuration = 0.1;
    /// <summary>
    /// NormalizeText splits on these characters; a "\r\n" pair yields an empty piece, which is
    /// dropped afterwards.
    /// </summary>
    private static readonly char[] LineBreaks = ['\n', '\r', '\v', '\f', '\x85', '\u2028', '\u2029'];
    /// <summary>
    /// A Chinese click label that starts with one of these verbs is already a command, so it is
    /// narrated as-is with a full stop and gets no select or open prefix.
    /// </summary>
    private static readonly string[] ChineseCommands = ["新建", "返回", "打开", "保存", "创建", "生成", "清除", "搜索", "关闭"];

    public static IReadOnlyList<BrowserTutorialBeat> Beats(
        IEnumerable<CaptureStep> steps,
        double duration,
        string language,
        RecordingCursor? cursor = null,
        IReadOnlySet<Guid>? excludedSteps = null)
    {
        // A non-finite or too-short duration yields no beats, since no step time could be placed
        // inside it.
        if (!double.IsFinite(duration) || duration < MinimumClipDuration)
            return [];
        // Keeps only unskipped, non-excluded steps whose time lies within [0, duration], sorted by
        // time; steps with no time are dropped, which makes the later null-forgiving reads hold.
        var timeline = steps
            .Where(step => !step.IsSkipped && excludedSteps?.Contains(step.Id) != true &&
                step.RecordingTime is { } time && time >= 0 && time <= duration)
            .OrderBy(step => step.RecordingTime)
            .ToArray();
        var result = new List<BrowserTutorialBeat>();
        // The index is advanced only inside the body, so each step is consumed by exactly one
        // group.
        for (var index = 0; index < timeline.Length;)
        {
            var firstStep = timeline[index++];
            var first = firstStep.RecordingTime!.Value;
            var last = firstStep;
            // A group spans steps less than 1.65 after its first step, not after the previous one:
            // steps at 2.0, 3.0, 3.7 and 4.0 form the groups {2.0, 3.0} and {3.7, 4.0}, because
            // 3.7 - 2.0 = 1.7.
            while (index < timeline.Length && timeline[index].RecordingTime!.Value - first < 1.65)
                last = timeline[index++];
            var start = Narration(firstStep, language);
            // Only the first and last steps are narrated, and a one-step group gets a single
            // phrase; middle steps add time but no words.
            var finish = ReferenceEquals(firstStep, last) ? "" : Narration(last, language);
            // A group with no narration yields no beat, so there can be fewer beats than groups.
            if (start.Length == 0 && finish.Length == 0)
                continue;
            // English phrases are joined with a space and other languages with nothing; identical
            // phrases collapse into one.
            var text = string.Join(
                language.StartsWith("en", StringComparison.Ordinal) ? " " : "",
                new[] { start, finish }.Where(phrase => phrase.Length > 0).Distinct(StringComparer.Ordinal));
            // Lead is the time shown before the action: at least 1.25 for typing and 0.85
            // otherwise, or longer when the cursor's approach starts earlier; a negative approach
            // falls back to the minimum.
            var minimum = firstStep.Kind == ActionKind.Type ? 1.25 : 0.85;
            var approachStart = cursor?.ApproachStart(first);
            var approach = approachStart is { } approachTime ? first - approachTime : 0;
            result.Add(new BrowserTutorialBeat(first, last.RecordingTime!.Value, Math.Max(minimum, approach), text));
        }
        return result.AsReadOnly();
    }

    public static BrowserTutorialDraft CreateDraft(
        IReadOnlyList<BrowserTutorialBeat> beats,
        IReadOnlyList<double> speechDurations,
        double duration,
        RecordingPointerActivity? pointerActivity = null,
        RecordingCursor? cursor = null)
    {
        // Beats and speech durations are paired by index, so a count mismatch returns an empty
        // draft instead of misaligned captions.
        if (!double.IsFinite(duration) || duration < MinimumClipDuration || beats.Count != speechDurations.Count)
            return new BrowserTutorialDraft(Array.Empty<RecordingTimeRange>(), Array.Empty<BrowserTutorialLine>());
        var protectedWindows = new List<RecordingTimeRange>();
        if (pointerActivity is not null)
        {
            foreach (var press in pointerActivity.Presses)
            {
                var approachStart = cursor?.ApproachStart(press.Start);
                // A press window opens at the earlier of 0.85 before the press and the cursor's
                // approach, clamped at 0, and closes 1.3 after release, capped at duration.
                var start = Math.Max(0, Math.Min(press.Start - 0.85, approachStart ?? press.Start));
                var end = Math.Min(duration, press.End + 1.3);
                if (end - start >= MinimumClipDuration) protectedWindows.Add(new RecordingTimeRange(start, end));
            }
        }
        var lines = new List<BrowserTutorialLine>();
        for (var index = 0; index < beats.Count; index++)
        {
            var beat = beats[index];
            var speech = speechDurations[index];
            // A missing, negative or non-finite speech length counts as zero; the caption's 0.85
            // floor then sets its length.
            var speechEstimate = double.IsFinite(speech) ? Math.Max(0, speech) : 0;
            var earliest = Math.Max(0, beat.First - beat.Lead);
            // A caption aims to start 0.25 before the beat, but early enough for the speech plus
            // 0.13 to end by duration, and never before 0.
            var latest = Math.Max(0, Math.Min(beat.First - 0.25, duration - speechEstimate - 0.13));
            // Captions never overlap: each starts at least 0.16 after the previous added caption
            // ends. With First 5, Lead 0.85, speech 2 and duration 30, the cue runs from 4.75 to
            // 6.75.
            var cueStart = Math.Max(latest, lines.Count > 0 ? lines[^1].Caption.End + 0.16 : 0);
            var cueEnd = Math.Min(duration, cueStart + Math.Max(0.85, speechEstimate));
            // A caption squeezed below 0.12 by the end of the recording is dropped; its window is
            // still kept, and its beat index is missing from the lines.
            if (cueEnd - cueStart >= 0.12)
                lines.Add(new BrowserTutorialLine(index, new RecordingCaption(cueStart, cueEnd, beat.Text)));
            var start = Math.Min(earliest, latest);
            // The window runs from the lead (or the cue, if earlier) until 1.3 after the last step
            // or 0.16 after the cue ends, whichever is later; the example above gives 4.15 to
            // 6.91.
            var end = Math.Min(duration, Math.Max(beat.Last + 1.3, Math.Max(cueEnd + 0.16, start + MinimumClipDuration)));
            // The slightly lower threshold keeps windows whose length rounds just under
            // MinimumClipDuration.
            if (end - start >= 0.099999) protectedWindows.Add(new RecordingTimeRange(start, end));
        }
        var merged = new List<RecordingTimeRange>();
        foreach (var window in protectedWindows.OrderBy(window => window.Start))
        {
            // Sorted windows that overlap or leave a gap under 0.55 merge into one, so short cuts
            // between nearby actions are avoided.
            if (merged.Count > 0 && window.Start - merged[^1].End < 0.55)
                merged[^1] = new RecordingTimeRange(merged[^1].Start, Math.Max(merged[^1].End, window.End));
            else merged.Add(window);
        }
        return new BrowserTutorialDraft(merged.AsReadOnly(), lines.AsReadOnly());
    }

    private static string Narration(CaptureStep step, string language)
    {
        // Labels are clipped to 76 text elements in English and to 24 in other languages.
        var display = NormalizeText(step.Title);
        var english = language.StartsWith("en", StringComparison.Ordinal);
        var labelLimit = english ? 76 : 24;
        // Frame entries and typing with no target label are narrated from the step title alone,
        // with a full stop in the language's style.
        if (step.Kind == ActionKind.EnterFrame ||
            (step.Kind == ActionKind.Type && step.Target.Label is null))
            return display.Length == 0 ? "" : $"{ClipText(display, labelLimit)}{(english ? "." : "。")}";
        var label = ClipText(TrimLabel(NormalizeText(step.Target.Label ?? "")), labelLimit);
        // With no usable label, the clipped title is returned without a full stop.
        if (label.Length == 0)
            return ClipText(display, labelLimit);
        // A title that reads as a submit action gets a fixed sentence for zh or ja, and the
        // English sentence for any other language.
        if (display.StartsWith("提交", StringComparison.Ordinal) ||
            display.StartsWith("Submit", StringComparison.Ordinal) ||
            display.EndsWith("を送信", StringComparison.Ordinal))
            return language.StartsWith("zh", StringComparison.Ordinal) ? "确认后提交。" :
                language.StartsWith("ja", StringComparison.Ordinal) ? "確認して送信します。" : "Submit the form.";
        if (language.StartsWith("zh", StringComparison.Ordinal))
            return step.Kind == ActionKind.Type ?
                $"{(label.StartsWith("搜索", StringComparison.Ordinal) ? "输入关键词，" : "填写")}{label}。" :
                ChineseCommands.Any(command => label.StartsWith(command, StringComparison.Ordinal)) ? $"{label}。" :
                new StringInfo(label).LengthInTextElements <= 8 ? $"选择{label}。" : $"打开「{label}」。";
        if (language.StartsWith("ja", StringComparison.Ordinal))
            return step.Kind == ActionKind.Type ? $"{label}を入力します。" :
                $"{label}を選びます。";
        // Any language that is neither zh nor ja gets English wording.
        return $"{(step.Kind == ActionKind.Type ? "Fill in" : "Select")} {label}.";
    }

    /// <summary>
    /// Trims each line and drops blank ones: "  Save \r\n\r\n Draft " becomes "Save\nDraft".
    /// </summary>
    private static string NormalizeText(string text) =>
        string.Join('\n', text.Split(LineBreaks).Select(line => line.Trim()).Where(line => line.Length > 0));

    private static string TrimLabel(string text)
    {
        // Strips tabs, ASCII and full-width plus signs, and space separators from both ends only,
        // so "+ New" becomes "New" and inner plus signs stay.
        static bool TrimCharacter(char value) => value is '\t' or '+' or '＋' ||
            char.GetUnicodeCategory(value) == UnicodeCategory.SpaceSeparator;
        var start = 0; var end = text.Length;
        while (start < end && TrimCharacter(text[start]))
            start++;
        while (start < end && TrimCharacter(text[end - 1]))
            end--;
        return text[start..end];
    }

    private static string ClipText(string text, int limit)
    {
        var elements = new StringInfo(text);
        // Cuts by text elements, so combining sequences and surrogate pairs are never split; no
        // ellipsis is added.
        return elements.LengthInTextElements <= limit ? text : elements.SubstringByTextElements(0, limit);
    }
}

public readonly record struct BrowserViewport(int Width, int Height)
{
    /// <summary>
    /// Preset CSS viewport sizes; Phone and Tablet are taller than wide.
    /// </summary>
    public static BrowserViewport Desktop { get; } = new(1920, 1080);
    public static BrowserViewport CompactDesktop { get; } = new(1440, 900);
    public static BrowserViewport Laptop { get; } = new(1280, 800);
    public static BrowserViewport Tablet { get; } = new(768, 1024);
    public static BrowserViewport Phone { get; } = new(390, 844);
    /// <summary>Bounds for either side of a custom viewport (see Custom for each axis).</summary>
    public const int MinimumDimension = 240, MaximumDimension = 3840;

    /// <summary>A custom size inside the supported range, or null.</summary>
    public static BrowserViewport? normalized(int width, int height) =>
        width is >= MinimumDimension and <= MaximumDimension && height is >= MinimumDimension and <= MaximumDimension
            ? new BrowserViewport(width, height) : null;

    /// <summary>
    /// Parses both sides as invariant-culture integers, so a leading sign is accepted; the width
    /// must be 320 to 3840 and the height 240 to 2160, and anything else gives null.
    /// </summary>
    public static BrowserViewport? Custom(string width, string height)
    {
        if (!int.TryParse(width.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var columns) ||
            !int.TryParse(height.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var rows) ||
            columns is < 320 or > 3840 || rows is < 240 or > 2160)
            return null;
        return new BrowserViewport(columns, rows);
    }

    /// <summary>Infers device-pixel scale from a full screenshot, optionally after a fixed browser toolbar.</summary>
    public double? ScreenshotScale(ReadOnlySpan<byte> png, int toolbarPixels = 0)
    {
        // Rejects an empty viewport, a negative toolbar, unreadable PNG dimensions, or an image no
        // taller than the toolbar.
        if (Width < 1 || Height < 1 || toolbarPixels < 0 ||
            !BrandLogoPng.TryReadDimensions(png, out var imageWidth, out var imageHeight) ||
            imageHeight <= toolbarPixels ||
            imageWidth > 8192u * 4096u / imageHeight) return null;
        var scale = (double)imageWidth / Width;
        // The scale comes from the width, so rounding error grows by Height / Width along the
        // height. For 1280×800 and a 2560×1700 image with a 100-pixel toolbar, the scale is 2 and
        // 1600 matches exactly, within the 1.625 tolerance.
        var tolerance = 1 + (double)Height / Width;
        return Math.Abs(imageHeight - toolbarPixels - Height * scale) <= tolerance ? scale : null;
    }

    public static BrowserViewportLayout? Fit(double width, double height, BrowserViewport? fixedSize)
    {
        // Non-finite sizes, or sizes below 1 or beyond int range, give null, so the int casts
        // below cannot overflow.
        if (!double.IsFinite(width) || !double.IsFinite(height) || width < 1 || height < 1 ||
            width > int.MaxValue || height > int.MaxValue)
            return null;
        if (fixedSize is not { } size)
        {
            // With no fixed size, the viewport is the floored area at scale 1 and fills it.
            var fluid = new BrowserViewport((int)Math.Floor(width), (int)Math.Floor(height));
            return new BrowserViewportLayout(fluid, new LogicalRect(0, 0, fluid.Width, fluid.Height), 1);
        }
        // Leaves a 28-unit margin in total, which is 14 per side once the frame is centered.
        var availableWidth = width - 28;
        var availableHeight = height - 28;
        if (availableWidth <= 0 || availableHeight <= 0 || size.Width <= 0 || size.Height <= 0)
            return null;
        // The frame only shrinks and never grows: fitting 1280×800 into 1000×700 gives scale
        // 0.759375 and a 972×607.5 frame at (14, 46.25).
        var scale = Math.Min(1, Math.Min(availableWidth / size.Width, availableHeight / size.Height));
        var frameWidth = size.Width * scale; var frameHeight = size.Height * scale;
        return new BrowserViewportLayout(size, new LogicalRect((width - frameWidth) / 2, (height - frameHeight) / 2,
            frameWidth, frameHeight), scale);
    }
}

public readonly record struct BrowserViewportLayout(BrowserViewport CssSize, LogicalRect Frame, double Scale);

public readonly record struct BrowserWindowLayout(
    int ClientWidth, int ClientHeight, int MinimumOuterWidth, int MinimumOuterHeight)
{
    public static BrowserWindowLayout Fit(
        int workWidth,
        int workHeight,
        double scale,
        int horizontalFrame,
        int verticalFrame,
        double logicalWidth = 1280,
        double logicalHeight = 800)
    {
        // These local functions read horizontalFrame and verticalFrame when called, so they see
        // the clamped values below; the client size is capped at what is left of the work area
        // after the frame.
        int Width(double points) => Math.Clamp((int)Math.Round(points * scale), 1,
            Math.Max(1, workWidth - horizontalFrame));
        int Height(double points) => Math.Clamp((int)Math.Round(points * scale), 1,
            Math.Max(1, workHeight - verticalFrame));
        horizontalFrame = Math.Clamp(horizontalFrame, 0, Math.Max(0, workWidth - 1));
        verticalFrame = Math.Clamp(verticalFrame, 0, Math.Max(0, workHeight - 1));
        // The client area is at least 850×520 logical units before scaling. With a 1920×1040 work
        // area, scale 1.5 and frames 16/39, the client is 1904×1001 and the minimum outer size is
        // 1291×819.
        var clientWidth = Width(Math.Max(850, logicalWidth)); var clientHeight = Height(Math.Max(520, logicalHeight));
        return new BrowserWindowLayout(clientWidth, clientHeight,
            Width(850) + horizontalFrame, Height(520) + verticalFrame);
    }

    /// <summary>
    /// Keeps 504 units for the rest of the layout and bounds the sidebar to 195 to 288, so an
    /// available width of 700 gives 196.
    /// </summary>
    public static double SidebarWidth(double availableWidth) => Math.Clamp(availableWidth - 480 - 24, 195, 288);
}
