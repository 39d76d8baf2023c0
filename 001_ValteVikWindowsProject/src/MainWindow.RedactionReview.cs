/*
 * Finds and clears redaction annotations that still await a privacy review. FindPending scans
 * steps and their annotations in list order and returns the next pending target after an anchor,
 * wrapping round to the earliest one. Confirm clears the review flag on one annotation through
 * ProjectAnnotations.Update.
 */
using ValteVik.Contracts;

namespace ValteVik.Windows.Project;

public readonly record struct RedactionReviewTarget(Guid StepId, Guid AnnotationId);

public static class RedactionReview
{
    public static bool IsPending(StepAnnotation annotation) =>
        annotation.Kind == AnnotationKind.Redaction && annotation.RequiresPrivacyReview;

    public static RedactionReviewTarget? FindPending(IEnumerable<CaptureStep> steps, RedactionReviewTarget? after = null)
    {
        RedactionReviewTarget? first = null;
        var passedAnchor = after is null;
        foreach (var step in steps)
        {
            foreach (var annotation in step.Annotations)
            {
                var target = new RedactionReviewTarget(step.Id, annotation.Id);
                // The anchor itself is skipped even while pending, so a lone pending anchor gives
                // null. An anchor that is never met leaves passedAnchor false, and the earliest
                // pending target comes back.
                if (after is { } anchor && target == anchor)
                {
                    passedAnchor = true;
                    continue;
                }
                if (!IsPending(annotation))
                {
                    continue;
                }
                if (passedAnchor)
                {
                    return target;
                }
                first ??= target;
            }
        }
        return first;
    }

    public static CaptureStep Confirm(CaptureStep step, Guid annotationId)
    {
        var annotation = step.Annotations.FirstOrDefault(mark => mark.Id == annotationId);
        // An unknown id or an already confirmed annotation returns the same step unchanged.
        return annotation is null || !IsPending(annotation)
            ? step
            : ProjectAnnotations.Update(step, annotation with { RequiresPrivacyReview = false });
    }
}
