/*
 * Merges pending automation-detected redactions and newly saved marks into a finished session
 * manifest, but only for steps whose screenshot file, recording time and annotation sequence still
 * match a baseline manifest. Both entry points copy the step list only when a step actually
 * changes, and otherwise return the incoming manifest instance. SameArtwork is the shared match
 * test.
 */
using ValteVik.Contracts;

namespace ValteVik.Windows.Project;
internal static class RecordingRedactions
{
    internal static SessionManifest Apply(
        string directory,
        SessionManifest current,
        SessionManifest baseline,
        IReadOnlyDictionary<Guid, DetectedRedactions> detected,
        Guid? editingArtworkStep)
    {
        // Both manifests must be finished and belong to the same session identity; otherwise
        // nothing is applied.
        if (!current.IsFinished || !baseline.IsFinished || current.Id != baseline.Id
            || current.CreatedAt != baseline.CreatedAt)
        {
            return current;
        }

        var baselines = baseline.Steps.ToDictionary(step => step.Id);
        List<CaptureStep>? steps = null;
        for (var index = 0; index < current.Steps.Count; index++)
        {
            var step = current.Steps[index];
            // Skips the step being edited, steps without a screenshot or detection, and steps
            // changed since the baseline.
            if (step.Id == editingArtworkStep || step.ScreenshotFile is not { } screenshot
                || !detected.TryGetValue(step.Id, out var redaction)
                || !baselines.TryGetValue(step.Id, out var baselineStep) || !SameArtwork(step, baselineStep))
            {
                continue;
            }

            ProjectImporter.ValidateMediaBasename(screenshot, "screenshotFile");
            // The image's media version must equal the detection's recorded source before regions
            // are bound.
            var media = ProjectMediaVersion.Read(Path.Combine(directory, "images", screenshot));
            if (media != redaction.Source)
            {
                // The committed editor session regenerated, recompressed, or replaced this exact still while its
                // assisted regions were pending. Those automation coordinates point at different pixels, so never
                // correlate them by step id alone or bind them to the newer artwork.
                continue;
            }

            var redacted = ProjectAnnotations.AddDetectedRedactions(step, redaction.Regions);
            // An unchanged instance means no regions were added, so the list is not copied.
            if (!ReferenceEquals(redacted, step))
            {
                steps ??= [.. current.Steps];
                steps[index] = redacted;
            }
        }

        return steps is null ? current : current with { Steps = steps };
    }

    internal static SessionManifest PreserveNewMarks(SessionManifest baseline, SessionManifest stored, SessionManifest pending)
    {
        // An unchanged UpdatedAt means nothing was stored since the baseline, so pending is
        // returned as it is.
        if (!baseline.IsFinished || !stored.IsFinished || stored.Id != baseline.Id
            || stored.CreatedAt != baseline.CreatedAt || stored.UpdatedAt == baseline.UpdatedAt)
        {
            return pending;
        }

        var baselines = baseline.Steps.ToDictionary(step => step.Id);
        var storedSteps = stored.Steps.ToDictionary(step => step.Id);
        List<CaptureStep>? steps = null;
        for (var index = 0; index < pending.Steps.Count; index++)
        {
            var step = pending.Steps[index];
            // The stored step must extend the baseline's annotations as an unchanged prefix; for
            // example, baseline 2 and stored 3 with the first two equal gives a delta of 1.
            if (!baselines.TryGetValue(step.Id, out var originalStep) || !SameArtwork(step, originalStep)
                || !storedSteps.TryGetValue(step.Id, out var storedStep)
                || storedStep.ScreenshotFile != originalStep.ScreenshotFile
                || storedStep.RecordingTime != originalStep.RecordingTime
                || storedStep.Annotations.Count <= originalStep.Annotations.Count
                || !storedStep.Annotations.Take(originalStep.Annotations.Count)
                    .SequenceEqual(originalStep.Annotations))
            {
                continue;
            }

            var delta = storedStep.Annotations.Skip(originalStep.Annotations.Count).ToArray();
            // The whole delta is dropped if any appended automation redaction still requires
            // privacy review.
            if (delta.Any(annotation => annotation.Kind is AnnotationKind.AutomationRedaction
                    && annotation.RequiresPrivacyReview))
            {
                continue;
            }

            steps ??= [.. pending.Steps];
            // The pending step matches the baseline artwork, so the delta lands after the same
            // original annotations.
            steps[index] = step with { Annotations = [.. step.Annotations, .. delta] };
        }

        return steps is null ? pending : pending with { Steps = steps };
    }

    /// <summary>
    /// Annotation comparison is ordered, so reordering counts as changed artwork.
    /// </summary>
    private static bool SameArtwork(CaptureStep candidate, CaptureStep baseline)
        => candidate.ScreenshotFile == baseline.ScreenshotFile
            && candidate.RecordingTime == baseline.RecordingTime
            && candidate.Annotations.SequenceEqual(baseline.Annotations);
}
