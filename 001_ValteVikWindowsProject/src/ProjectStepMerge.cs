/*
 * Merges a contiguous run of selected captured steps into its first step and returns a new
 * manifest. SurvivorId and Apply both locate the run through FindRun, and Apply returns the
 * manifest unchanged unless the run still starts at the given survivor. The merged step keeps the
 * annotations of every step in the run and gains the other titles in its caption, and flow
 * references to the removed steps are redirected to it.
 */
using ValteVik.Contracts;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ValteVik.Windows.Project;

/// <summary>
/// Combines a contiguous block of ordinary recorded frames into its first step, carrying over
/// the annotations of every frame and appending the other titles to the caption.
/// </summary>
public static class ProjectStepMerge
{
    public static Guid? SurvivorId(List<CaptureStep> steps, IReadOnlySet<Guid> ids)
    {
        var start = FindRun(steps, ids);
        return start < 0 ? null : steps[start].Id;
    }

    public static SessionManifest Apply(SessionManifest current, Guid survivorId, IReadOnlySet<Guid> ids)
    {
        var start = FindRun(current.Steps, ids);
        if (start < 0 || current.Steps[start].Id != survivorId) return current;
        var selected = current.Steps.GetRange(start, ids.Count);
        var survivor = selected[0];
        var seenAnnotationIds = new HashSet<Guid>();
        var annotations = new List<StepAnnotation>();
        foreach (var annotation in selected.SelectMany(step => step.Annotations))
        {
            var carried = annotation;
            while (!seenAnnotationIds.Add(carried.Id)) carried = carried with { Id = Guid.NewGuid() };
            annotations.Add(carried);
        }
        // Example: survivor caption "Open" followed by titles "" and "Save" gives "Open\nSave",
        // because empty lines are dropped.
        var merged = survivor with
        {
            Caption = string.Join("\n", selected.Skip(1)
                .Select(step => step.Title).Prepend(survivor.Caption)
                .Where(line => !string.IsNullOrEmpty(line))),
            Annotations = annotations
        };
        ProjectAnnotations.Validate(merged);
        var steps = current.Steps.ToList();
        steps[start] = merged;
        steps.RemoveRange(start + 1, ids.Count - 1);
        ProjectStepReferences.RepairAfterRemoval(
            steps,
            selected.Skip(1).Select(step => step.Id).ToHashSet(),
            survivorId);
        return current with { Steps = steps };
    }

    private static int FindRun(List<CaptureStep> steps, IReadOnlySet<Guid> ids)
    {
        // A run needs at least two steps and starts at the first step whose id is selected. Every
        // step in it must be selected and captured, so with unique step ids the run covers the
        // whole selection.
        if (ids.Count < 2) return -1;
        var start = steps.FindIndex(step => ids.Contains(step.Id));
        if (start < 0 || ids.Count > steps.Count - start) return -1;
        for (var offset = start; offset < start + ids.Count; offset++)
        {
            var step = steps[offset];
            if (!ids.Contains(step.Id) || !RecordingFrameSteps.IsCaptured(step)) return -1;
        }
        return start;
    }
}
