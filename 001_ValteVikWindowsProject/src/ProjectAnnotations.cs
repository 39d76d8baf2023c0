using ValteVik.Contracts;

namespace ValteVik.Windows.Project;

/// <summary>
/// Edits the annotation layers of one step. List order is paint order: the last annotation is on
/// top. Every edit returns a validated new step, or the same instance when nothing changes.
/// </summary>
public static class ProjectAnnotations
{
    /// <summary>
    /// Upper bound on annotations per step. Validate rejects a larger list, while
    /// AddDetectedRedactions stops adding at this count instead of throwing.
    /// </summary>
    public const int MaximumCount = 500;

    /// <summary>Throws InvalidDataException when an annotation is invalid, repeated or too many.</summary>
    public static void Validate(CaptureStep step)
    {
        if (step.Annotations.Count > MaximumCount)
            throw new InvalidDataException($"Step {step.Id} has too many annotations.");
        var ids = new HashSet<Guid>();
        foreach (var annotation in step.Annotations)
        {
            // A null entry and a repeated id are both rejected. HashSet.Add returns false for an
            // id it already holds.
            if (annotation is null || !ids.Add(annotation.Id))
                throw new InvalidDataException($"Step {step.Id} repeats an annotation.");
            try { annotation.Validated(); }
            catch (Exception ex) when (ex is ArgumentException or InvalidOperationException)
            {
                // Argument and invalid-operation failures are rewrapped so callers handle one
                // exception type. Any other exception from Validated propagates unchanged.
                throw new InvalidDataException($"Step {step.Id} has an invalid annotation.", ex);
            }
        }
    }

    public static CaptureStep Add(CaptureStep step, StepAnnotation annotation) =>
        With(step, [.. step.Annotations, annotation]);

    public static CaptureStep Update(CaptureStep step, StepAnnotation annotation)
    {
        var index = IndexOf(step, annotation.Id);
        // An equal annotation returns the same step instance, so callers comparing references see
        // no edit.
        if (step.Annotations[index] == annotation) return step;
        var list = step.Annotations.ToList();
        list[index] = annotation;
        return With(step, list);
    }

    public static CaptureStep Remove(CaptureStep step, Guid id)
    {
        var index = IndexOf(step, id);
        var list = step.Annotations.ToList();
        list.RemoveAt(index);
        return With(step, list);
    }

    /// <summary>Moves a layer by offset places, stopping at either end.</summary>
    public static CaptureStep MoveLayer(CaptureStep step, Guid id, int offset) =>
        MoveTo(step, id, IndexOf(step, id) + offset);

    /// <summary>
    /// The huge target is clamped by MoveTo to the last index, which is the top layer.
    /// MoveLayerToBack's int.MinValue clamps to 0.
    /// </summary>
    public static CaptureStep MoveLayerToFront(CaptureStep step, Guid id) => MoveTo(step, id, int.MaxValue);

    public static CaptureStep MoveLayerToBack(CaptureStep step, Guid id) => MoveTo(step, id, int.MinValue);

    /// <summary>Adds a redaction awaiting privacy review for each region no redaction covers yet.</summary>
    public static CaptureStep AddDetectedRedactions(CaptureStep step, IReadOnlyList<LogicalRect> regions)
    {
        var list = step.Annotations.ToList();
        foreach (var region in regions)
        {
            // Non-finite origins are dropped, and so are zero, negative or NaN sizes: !(NaN > 0)
            // is true.
            if (!double.IsFinite(region.X) || !double.IsFinite(region.Y) || !(region.Width > 0) || !(region.Height > 0)) continue;
            var mark = StepAnnotation.CreateDefault(AnnotationKind.Redaction, region, string.Empty) with { RequiresPrivacyReview = true };
            // A region is covered only by a redaction with exactly the same start and end. Marks
            // added earlier in this loop count too, so repeated regions give one mark.
            if (list.Any(existing => existing.Kind is AnnotationKind.Redaction or AnnotationKind.AutomationRedaction &&
                    existing.Start == mark.Start && existing.End == mark.End)) continue;
            // Reaching the cap silently drops the remaining regions rather than failing the whole
            // step.
            if (list.Count >= MaximumCount) break;
            list.Add(mark);
        }
        // An unchanged count means nothing was added, so the original instance comes back.
        return list.Count == step.Annotations.Count ? step : With(step, list);
    }

    private static CaptureStep MoveTo(CaptureStep step, Guid id, int target)
    {
        var index = IndexOf(step, id);
        // IndexOf has already thrown for an empty list, so Count - 1 is at least 0 here.
        target = Math.Clamp(target, 0, step.Annotations.Count - 1);
        if (target == index) return step;
        var list = step.Annotations.ToList();
        var annotation = list[index];
        list.RemoveAt(index);
        list.Insert(target, annotation);
        return With(step, list);
    }

    private static int IndexOf(CaptureStep step, Guid id)
    {
        var index = step.Annotations.FindIndex(annotation => annotation.Id == id);
        return index >= 0 ? index : throw new InvalidDataException("The annotation is no longer on this step.");
    }

    private static CaptureStep With(CaptureStep step, List<StepAnnotation> annotations)
    {
        var updated = step with { Annotations = annotations };
        // Every edit passes through here, so adding a 501st mark or a repeated id throws
        // InvalidDataException.
        Validate(updated);
        return updated;
    }
}
