/*
 * Checks whether capture steps still match the source that a cloud proposal was built from.
 * MatchesSource compares a step's identity, screenshot, display geometry, timing, skip state,
 * protected targets and redaction spans. AllProposalSourcesMatch applies that check to each
 * proposed step that UsedBy marks as cloud-produced from visible text.
 */
using ValteVik.Intelligence;
using ValteVik.Contracts;

namespace ValteVik.Intelligence;

public static class VisualSampleEvidence
{
        /// <summary>
        /// Every listed field must be equal. Redactions are compared in annotation order, so the
        /// same redactions in a different order count as a change.
        /// </summary>
        public static bool MatchesSource(CaptureStep baseline, CaptureStep current)
        {
            return baseline.Id == current.Id
                && baseline.Kind == current.Kind
                && baseline.ScreenshotFile == current.ScreenshotFile
                && baseline.DisplayID == current.DisplayID
                && baseline.DisplayFrame == current.DisplayFrame
                && baseline.ScaleFactor == current.ScaleFactor
                && baseline.RecordingTime == current.RecordingTime
                && baseline.IsSkipped == current.IsSkipped
                && SameProtectedField(baseline.Target, current.Target)
                && SameProtectedField(baseline.OutcomeTarget, current.OutcomeTarget)
                && Redactions(baseline).SequenceEqual(Redactions(current));
        }

        // Cloud validation may compare a password field's identity and geometry, but
        // never its plaintext or any portion of the original text.
        private static bool SameProtectedField(ActionTarget? baseline, ActionTarget? current)
        {
            // A target that became secure, or stopped being secure, is a mismatch.
            if (SensitiveContentDetector.IsSecureField(baseline) != SensitiveContentDetector.IsSecureField(current)) { return false; }
            // When neither target is secure, this returns true without comparing the targets. When
            // both are secure, only their element frames must be equal.
            return !SensitiveContentDetector.IsSecureField(baseline) || baseline?.ElementFrame == current?.ElementFrame;
        }

        internal static bool UsedBy(CaptureStep step)
        {
            return step.Intelligence is { Source: IntelligenceSource.Cloud } intelligence && intelligence.EvidenceSources.Contains(IntelligenceEvidenceSource.VisibleText);
        }

        internal static bool AllProposalSourcesMatch(
            this IEnumerable<CaptureStep> proposed,
            IReadOnlyDictionary<Guid, CaptureStep> baseline,
            IReadOnlyDictionary<Guid, CaptureStep> current)
        {
            // A step missing from either dictionary fails the check. Other steps are skipped, so a
            // proposal with no such steps returns true.
            return proposed.Where(UsedBy).All(update => baseline.TryGetValue(update.Id, out var original)
                && current.TryGetValue(update.Id, out var latest)
                && MatchesSource(original, latest));
        }

        private static IEnumerable<(LogicalPoint Start, LogicalPoint End)> Redactions(CaptureStep step)
        {
            return step.Annotations.Where(annotation => annotation.Kind == AnnotationKind.Redaction)
                .Select(annotation => (annotation.Start, annotation.End));
        }
}
