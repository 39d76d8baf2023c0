/*
 * Builds new manifest versions that add or re-point screenshot steps taken from recording frames.
 * Insert and Split both check the frame against the recording duration and pick an index among
 * captured steps by recording time. They then hand off to InsertStep, which borrows display
 * geometry from a neighbouring captured step. ReplaceScreenshot swaps one step's screenshot only
 * if that step still matches the caller's snapshot. Each method returns a new manifest with a
 * copied step list, and returns the input manifest unchanged when a check fails.
 */
using ValteVik.Contracts;

namespace ValteVik.Windows.Project;

/// <summary>
/// Pairs the manifest before and after a frame-step save with the new step's id, its screenshot
/// path and the screenshot fingerprints keyed by name.
/// </summary>
public sealed record SavedRecordingFrameStep(
    SessionManifest Previous,
    SessionManifest Saved,
    Guid StepId,
    string ScreenshotPath,
    IReadOnlyDictionary<string, ProjectFileFingerprint> Screenshots);

internal static class RecordingFrameSteps
{
    /// <summary>
    /// Places the new step after the last captured step whose time is finite, non-negative, not
    /// below the previously accepted time and not after the frame; out-of-order steps are skipped,
    /// not treated as a stop. Example: captured times 1, 5, 3, 8 with frame 6 accept 1 and 5, skip
    /// 3 (below 5) and 8 (after 6), so insertion is 2.
    /// </summary>
    internal static SessionManifest Insert(
        SessionManifest current,
        RecordingStepFrame frame,
        Guid id,
        string fileName,
        string title,
        string reason,
        double? measuredDuration)
    {
        ValidateFrame(measuredDuration ?? current.RecordingDuration, frame);
        double previousTime = double.NegativeInfinity;
        int insertion = 0;
        for (int index = 0; index < current.Steps.Count; index++)
        {
            CaptureStep step = current.Steps[index];
            if (!IsCaptured(step) ||
                step.RecordingTime is not { } time ||
                !double.IsFinite(time) || time < 0 || time < previousTime || time > frame.Time)
            {
                continue;
            }
            previousTime = time;
            insertion = index + 1;
        }
        // The step before a nonzero insertion is always a captured one; at index 0 there is no
        // predecessor, so the step is marked as introducing the flow.
        return InsertStep(
            current,
            frame,
            id,
            fileName,
            title,
            reason,
            insertion,
            insertion > 0 ? current.Steps[insertion - 1] : null);
    }

    /// <summary>
    /// Inserts directly after the selected step in list order, but only when the frame lies
    /// strictly inside the gap to the next captured time, with a 0.05 s margin on each side.
    /// </summary>
    internal static SessionManifest Split(
        SessionManifest current,
        CaptureStep selected,
        RecordingStepFrame frame,
        Guid id,
        string fileName,
        string titleFormat,
        string reason,
        double? measuredDuration)
    {
        ValidateFrame(measuredDuration ?? current.RecordingDuration, frame);
        int index = current.Steps.FindIndex(step => step.Id == selected.Id);
        if (index < 0) return current;
        CaptureStep number = current.Steps[index];
        // The selected step must still exist by id with the same kind and time; otherwise the
        // selection is stale and nothing changes. Example: selected at 10 s rejects a frame at
        // 10.05 s.
        if (!IsCaptured(number)
            || number.Kind != selected.Kind
            || number.RecordingTime != selected.RecordingTime
            || number.RecordingTime is not { } time
            || !double.IsFinite(time) || time < 0d
            || frame.Time <= time + 0.05)
        {
            return current;
        }
        // Finds the smallest captured time strictly after the selected one; with none it stays
        // infinite, so the upper bound never rejects. Example: next at 12 s rejects 11.96 s and
        // accepts 11 s.
        double followingTime = double.PositiveInfinity;
        foreach (CaptureStep step in current.Steps)
        {
            if (!IsCaptured(step) ||
                step.RecordingTime is not { } candidateTime ||
                !double.IsFinite(candidateTime) ||
                candidateTime <= time ||
                candidateTime >= followingTime)
            {
                continue;
            }
            followingTime = candidateTime;
        }
        if (frame.Time >= followingTime - 0.05) return current;
        // The selected step's title fills placeholder {0} of titleFormat.
        string title = string.Format(System.Globalization.CultureInfo.CurrentCulture, titleFormat, number.Title);
        return InsertStep(current, frame, id, fileName, title, reason, index + 1, number);
    }

    private static SessionManifest InsertStep(
        SessionManifest current,
        RecordingStepFrame frame,
        Guid id,
        string fileName,
        string title,
        string reason,
        int insertion,
        CaptureStep? previous)
    {
        // Geometry comes from the predecessor, else from the first captured step, else from the
        // frame's own pixel size.
        CaptureStep? source = previous ?? current.Steps.FirstOrDefault(IsCaptured);
        LogicalRect frameForDisplay = source?.DisplayFrame ??
            new LogicalRect(0, 0, frame.PixelWidth, frame.PixelHeight);
        // CapturedAt is the manifest's creation time plus the frame offset; ScaleFactor is pixel
        // width over logical width, e.g. a 2560-pixel frame over a 1280-wide display frame gives
        // 2, and a zero-width frame falls back to 1.
        CaptureStep captured = new()
        {
            Id = id,
            Kind = ActionKind.Screenshot,
            Target = new ActionTarget { AncestryLabels = new List<string>() },
            CapturedAt = current.CreatedAt.AddSeconds(frame.Time),
            RecordingTime = frame.Time,
            ScreenshotFile = fileName,
            DisplayID = source?.DisplayID ?? 0,
            DisplayFrame = frameForDisplay,
            ScaleFactor = frameForDisplay.Width > 0
                ? frame.PixelWidth / frameForDisplay.Width
                : 1,
            Title = title,
            Caption = string.Empty,
            IsSkipped = false,
            IsOutcomeUnchangedConfirmed = false,
            IsFramed = false,
            FramingTightness = 3,
            ShowsClickHighlight = false,
            Annotations = new List<StepAnnotation>(),
            Intelligence = new StepIntelligence
            {
                Source = IntelligenceSource.Author,
                Confidence = 1,
                Reason = reason,
                FlowRelation = new StepFlowRelation
                {
                    Kind = previous is null
                        ? StepFlowRelationKind.Introduces
                        : StepFlowRelationKind.FollowsPrevious,
                    RelatedStepID = previous?.Id
                },
                EvidenceSources = new List<IntelligenceEvidenceSource>
                {
                    IntelligenceEvidenceSource.RecordingTimingMetadata,
                    IntelligenceEvidenceSource.TimingDistribution
                }
            }
        };
        List<CaptureStep> steps = current.Steps.ToList();
        steps.Insert(insertion, captured);
        return current with { Steps = steps };
    }

    /// <summary>
    /// Every presentation field, annotations included, must equal the caller's snapshot; any
    /// mismatch returns the manifest unchanged.
    /// </summary>
    internal static SessionManifest ReplaceScreenshot(
        SessionManifest current,
        CaptureStep selected,
        string fileName,
        string reason,
        RecordingStepFrame? replacementFrame)
    {
        int index = current.Steps.FindIndex(step => step.Id == selected.Id);
        if (index < 0) return current;
        CaptureStep step = current.Steps[index];
        if (!IsCaptured(step)
            || step.Kind != selected.Kind
            || step.RecordingTime != selected.RecordingTime
            || step.ScreenshotFile != selected.ScreenshotFile
            || step.CustomCrop != selected.CustomCrop
            || step.DisplayFrame != selected.DisplayFrame
            || step.ScaleFactor != selected.ScaleFactor
            || step.IsFramed != selected.IsFramed
            || step.FramingTightness != selected.FramingTightness
            || step.ShowsClickHighlight != selected.ShowsClickHighlight
            || step.ClickHighlightColorHex != selected.ClickHighlightColorHex
            || step.ClickHighlightPoint != selected.ClickHighlightPoint
            || step.ClickHighlightRadius != selected.ClickHighlightRadius
            || step.ClickHighlightLineWidth != selected.ClickHighlightLineWidth
            || !step.Annotations.SequenceEqual(selected.Annotations))
        {
            return current;
        }
        // Crop, annotations, framing and click highlight are cleared so none of the old image's
        // markup carries onto the new file.
        CaptureStep updated = step with
        {
            ScreenshotFile = fileName,
            CustomCrop = null,
            Annotations = new List<StepAnnotation>(),
            IsFramed = false,
            ShowsClickHighlight = false,
            Intelligence = StepIntelligence.AttributedToAuthor(step.Intelligence, reason)
        };
        // Only a step that had no screenshot and no usable display frame takes geometry from the
        // replacement frame, at scale 1.
        if (step.ScreenshotFile == null &&
            (step.DisplayFrame.Width <= 0 || step.DisplayFrame.Height <= 0) &&
            replacementFrame is { PixelWidth: > 0, PixelHeight: > 0 } restoredFrame)
        {
            updated = updated with
            {
                DisplayFrame = new LogicalRect(0, 0, restoredFrame.PixelWidth, restoredFrame.PixelHeight),
                ScaleFactor = 1d
            };
        }
        List<CaptureStep> steps = current.Steps.ToList();
        steps[index] = updated;
        return current with { Steps = steps };
    }

    private static void ValidateFrame(double? duration, RecordingStepFrame frame)
    {
        // When both durations are null the NaN comparison is false, so only time and pixel size
        // are checked.
        if (!double.IsFinite(frame.Time) || frame.Time < 0
            || frame.Time > (duration ?? double.NaN)
            || frame.PixelWidth <= 0 || frame.PixelHeight <= 0)
        {
            throw new InvalidDataException(
                "The source frame is outside the project recording.");
        }
    }

    /// <summary>
    /// Notes and sections are not captured steps and are ignored by every time search here.
    /// </summary>
    internal static bool IsCaptured(CaptureStep step) => step.Kind is not (
        ActionKind.Note or ActionKind.Section);
}
