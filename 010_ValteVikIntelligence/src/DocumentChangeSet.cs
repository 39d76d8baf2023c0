/*
 * Compares two snapshots of the same session manifest, an original and a proposed edit, and
 * records each difference as a DocumentChange with a stable ID. The differences it records are the
 * document name, each step's title, caption and skip state, and the relative order of shared
 * steps. Callers later pass a live manifest. ReviewableChanges keeps only the changes whose
 * baseline fields and visual sources still hold in it, Apply composes the accepted subset of those
 * onto it, and RestoreReviewedEdit reapplies every change at once under looser checks. The step
 * maps and both order arrays are built once in the constructor and read by every later call.
 */
namespace ValteVik.Intelligence;

using System.Text.Json;
using ValteVik.Contracts;

public sealed class DocumentChangeSet
{
    private readonly SessionManifest _original;
    private readonly SessionManifest _proposed;
    private readonly bool _allowReviewedAuthorChanges;
    private readonly Guid[] _reviewedVisualSources;
    /// <summary>
    /// Empty defaults keep these maps and the order arrays below usable when the constructor
    /// returns early for mismatched manifests.
    /// </summary>
    private readonly IReadOnlyDictionary<Guid, CaptureStep> _originalSteps = new Dictionary<Guid, CaptureStep>();
    private readonly IReadOnlyDictionary<Guid, CaptureStep> _proposedSteps = new Dictionary<Guid, CaptureStep>();
    private readonly Guid[] _beforeOrder = Array.Empty<Guid>();
    private readonly Guid[] _afterOrder = Array.Empty<Guid>();

    public DocumentChangeSet(SessionManifest original, SessionManifest proposed,
        bool allowReviewedAuthorChanges = false,
        IEnumerable<Guid>? reviewedVisualSources = null)
    {
        _original = original;
        _proposed = proposed;
        _allowReviewedAuthorChanges = allowReviewedAuthorChanges;
        // Duplicate IDs are dropped and a null argument becomes an empty array.
        _reviewedVisualSources = reviewedVisualSources?.Distinct().ToArray() ?? [];

        // A different Id or CreatedAt means the manifests are not versions of one session, so
        // Changes stays empty and later calls find nothing to review or apply.
        if (original.Id != proposed.Id || original.CreatedAt != proposed.CreatedAt)
        {
            Changes = Array.Empty<DocumentChange>();
            return;
        }

        // ToDictionary throws if either manifest holds two steps with the same Id.
        _originalSteps = original.Steps.ToDictionary(step => step.Id);
        _proposedSteps = proposed.Steps.ToDictionary(step => step.Id);

        var changes = new List<DocumentChange>();
        if (original.Name != proposed.Name)
        {
            changes.Add(new DocumentChange
            {
                Id = new DocumentChangeID(DocumentChangeKind.DocumentName),
                Kind = DocumentChangeKind.DocumentName,
                Before = original.Name,
                After = proposed.Name
            });
        }

        // Only steps present in both manifests are compared, so steps added or removed by the
        // proposal produce no change.
        for (var index = 0; index < original.Steps.Count; index++)
        {
            var step = original.Steps[index];
            if (!_proposedSteps.TryGetValue(step.Id, out var replacement))
            {
                continue;
            }

            Add(DocumentChangeKind.Title, step.Title, replacement.Title,
                ref changes, index, step);
            Add(DocumentChangeKind.Caption, step.Caption, replacement.Caption,
                ref changes, index, step);
            if (step.IsSkipped != replacement.IsSkipped)
            {
                // Before and After carry titles for display, while the skip flags themselves go in
                // BeforeIsSkipped and AfterIsSkipped.
                changes.Add(new DocumentChange
                {
                    Id = new DocumentChangeID(DocumentChangeKind.Visibility, step.Id),
                    Kind = DocumentChangeKind.Visibility,
                    StepID = step.Id,
                    StepNumber = index + 1,
                    Before = step.Title,
                    After = replacement.Title,
                    BeforeIsSkipped = step.IsSkipped,
                    AfterIsSkipped = replacement.IsSkipped
                });
            }
        }

        // Both orders are limited to IDs found in both manifests, so they hold the same set and
        // can differ only in arrangement. For example, original [A,B,C,D] and proposed [C,A,B,E]
        // give before [A,B,C] and after [C,A,B], which records an Order change listing the titles.
        _beforeOrder = original.Steps.Select(step => step.Id)
            .Where(_proposedSteps.ContainsKey).ToArray();
        _afterOrder = proposed.Steps.Select(step => step.Id)
            .Where(_originalSteps.ContainsKey).ToArray();
        if (!_beforeOrder.SequenceEqual(_afterOrder))
        {
            changes.Add(new DocumentChange
            {
                Id = new DocumentChangeID(DocumentChangeKind.Order),
                Kind = DocumentChangeKind.Order,
                Before = _beforeOrder.Select(id => _originalSteps[id].Title).ToList(),
                After = _afterOrder.Select(id => _proposedSteps[id].Title).ToList()
            });
        }

        Changes = changes;
    }

    public IReadOnlyList<DocumentChange> Changes { get; }

    /// <summary>
    /// A change stays reviewable only when current is the same session and the fields it would
    /// overwrite still equal the original, so edits made since the proposal are not overwritten.
    /// </summary>
    public IReadOnlyList<DocumentChange> ReviewableChanges(
        SessionManifest current, IReadOnlySet<Guid>? staleVisualSources = null)
    {
        if (current.Id != _original.Id || current.CreatedAt != _original.CreatedAt)
        {
            return Array.Empty<DocumentChange>();
        }

        var steps = current.Steps.ToDictionary(step => step.Id);
        // Steps the caller marks stale are unavailable, and their step changes are dropped. So is
        // any reviewed visual source that is missing from the original or live manifest, or whose
        // evidence no longer matches.
        var unavailableVisualSources = staleVisualSources is { Count: > 0 }
            ? new HashSet<Guid>(staleVisualSources)
            : new HashSet<Guid>();
        foreach (var id in _reviewedVisualSources)
        {
            if (!_originalSteps.TryGetValue(id, out var original)
                || !steps.TryGetValue(id, out var live)
                || !VisualSampleEvidence.MatchesSource(original, live))
            {
                unavailableVisualSources.Add(id);
            }
        }
        // Name and order changes concern the whole document, so they require every visual source
        // to match; step changes are checked per step instead.
        var visualSourcesMatch = unavailableVisualSources.Count == 0
            && VisualSampleEvidence.AllProposalSourcesMatch(
                _proposedSteps.Values, _originalSteps, steps);
        return Changes.Where(change => !change.StepID.HasValue
            || !unavailableVisualSources.Contains(change.StepID.Value))
            .Where(change => MatchesReviewedBaseline(change, current, steps, visualSourcesMatch))
            .ToArray();
    }

    public SessionManifest Apply(
        IReadOnlySet<DocumentChangeID> acceptedIDs, SessionManifest current,
        IReadOnlySet<Guid>? staleVisualSources = null)
    {
        if (acceptedIDs.Count == 0)
        {
            return current;
        }
        // Accepted IDs are intersected with the changes still reviewable against current, so
        // accepting a stale change has no effect and an empty intersection returns current
        // unchanged.
        var applicable = ReviewableChanges(current, staleVisualSources)
            .Where(change => acceptedIDs.Contains(change.Id)).ToArray();
        return applicable.Length == 0 ? current : Compose(applicable, current, restoring: false);
    }

    /// <summary>
    /// Reapplies all changes only when each one passes the baseline check in restoring mode. That
    /// mode treats visual sources as matching and skips the screenshot, recording time and
    /// intelligence source checks; if any single change fails, current is returned untouched.
    /// </summary>
    public SessionManifest RestoreReviewedEdit(SessionManifest current)
    {
        if (current.Id != _original.Id || current.CreatedAt != _original.CreatedAt
            || Changes.Count == 0)
        {
            return current;
        }

        var steps = current.Steps.ToDictionary(step => step.Id);
        if (!Changes.All(change => MatchesReviewedBaseline(
                change, current, steps, visualSourcesMatch: true, restoring: true)))
        {
            return current;
        }

        return Compose(Changes, current, restoring: true);
    }

    /// <summary>
    /// Builds a new manifest from current. Accepted step changes copy proposed field values, an
    /// accepted Order change rearranges steps, and an accepted name change copies the proposed
    /// name.
    /// </summary>
    private SessionManifest Compose(
        IReadOnlyList<DocumentChange> applicable, SessionManifest current, bool restoring)
    {
        var nameAccepted = applicable.Any(change => change.Kind == DocumentChangeKind.DocumentName);
        var accepted = applicable.Where(change => change.StepID.HasValue)
            .ToLookup(change => change.StepID!.Value);
        var steps = current.Steps.Select(step =>
        {
            if (!accepted.Contains(step.Id))
            {
                return step;
            }
            var replacement = _proposedSteps[step.Id];
            foreach (var change in accepted[step.Id])
            {
                // Several accepted kinds for one step are applied in turn, each copying only its
                // own field from the proposed step.
                step = change.Kind switch
                {
                    DocumentChangeKind.Title => step with { Title = replacement.Title },
                    DocumentChangeKind.Caption => step with { Caption = replacement.Caption },
                    DocumentChangeKind.Visibility => step with { IsSkipped = replacement.IsSkipped },
                    _ => step
                };
            }
            // If the live step's intelligence already differs from the original, it was edited
            // separately and is kept; otherwise the proposed intelligence replaces it.
            if (!SameIntelligence(
                    _originalSteps[step.Id].Intelligence, step.Intelligence))
            {
                return step;
            }
            var intelligence = replacement.Intelligence;
            // When applying rather than restoring, a non-author proposal for an author-owned step
            // is re-attributed to the author, keeping the current reason. The proposal is used if
            // it exists, and the current intelligence otherwise.
            if (!restoring
                && step.Intelligence?.Source == IntelligenceSource.Author
                && intelligence?.Source != IntelligenceSource.Author)
            {
                intelligence = ValteVik.Contracts.StepIntelligence
                    .AttributedToAuthor(intelligence ?? step.Intelligence, step.Intelligence.Reason);
            }
            return step with { Intelligence = intelligence };
        }).ToList();
        // Slots in current held by reordered steps are refilled in after-order, and other steps
        // keep their slots. For example, current [A,X,B,C] with after order [C,A,B] becomes
        // [C,X,A,B].
        if (applicable.Any(change => change.Kind == DocumentChangeKind.Order))
        {
            var byId = steps.ToDictionary(step => step.Id);
            var order = _afterOrder.ToHashSet();
            // The byId lookups rely on every reordered ID being in current, which the Order
            // baseline check requires.
            using var ordered = _afterOrder.Select(id => byId[id]).GetEnumerator();
            foreach (var index in Enumerable.Range(0, steps.Count)
                .Where(index => order.Contains(steps[index].Id)))
            {
                if (ordered.MoveNext())
                {
                    steps[index] = ordered.Current;
                }
            }
        }

        // Preserve an independently retained current title unless that exact
        // title's acceptance explicitly asks for the proposed replacement.
        return current with
        {
            Name = nameAccepted ? _proposed.Name : current.Name,
            NameIntelligenceSource = nameAccepted && (restoring
                || current.NameIntelligenceSource != IntelligenceSource.Author)
                ? _proposed.NameIntelligenceSource
                : current.NameIntelligenceSource,
            Steps = steps
        };
    }

    /// <summary>
    /// Two values count as equal when they are the same reference, including both null, or when
    /// both serialize to identical JSON under the manifest options.
    /// </summary>
    private static bool SameIntelligence(StepIntelligence? expected, StepIntelligence? actual) =>
        ReferenceEquals(expected, actual)
        || expected is not null && actual is not null
            && JsonSerializer.Serialize(expected, ManifestJson.Options)
                == JsonSerializer.Serialize(actual, ManifestJson.Options);

    private bool MatchesReviewedBaseline(
        DocumentChange change, SessionManifest current,
        IReadOnlyDictionary<Guid, CaptureStep> steps,
        bool visualSourcesMatch, bool restoring = false)
    {
        if (change.Kind == DocumentChangeKind.DocumentName)
        {
            // The name and its source must be unchanged since the original. An author-owned name
            // is replaced only by an author-sourced proposal, unless reviewed author changes are
            // allowed.
            return visualSourcesMatch && current.Name == _original.Name
                && current.NameIntelligenceSource == _original.NameIntelligenceSource
                && (_allowReviewedAuthorChanges || current.NameIntelligenceSource
                    != IntelligenceSource.Author
                    || _proposed.NameIntelligenceSource == IntelligenceSource.Author);
        }

        if (change.Kind == DocumentChangeKind.Order)
        {
            var order = _beforeOrder.ToHashSet();
            // Current must keep the original relative order of the shared steps; a removed step
            // shortens the filtered sequence and fails the comparison.
            return visualSourcesMatch
                && current.Steps.Select(step => step.Id).Where(order.Contains)
                    .SequenceEqual(_beforeOrder);
        }

        // A step change whose step is no longer in current cannot apply.
        if (!change.StepID.HasValue || !steps.TryGetValue(change.StepID.Value, out var currentStep))
        {
            return false;
        }

        var baseline = _originalSteps[change.StepID.Value];
        // Kind must match in every mode. Outside restoring, the screenshot, recording time and
        // intelligence source must also be unchanged, and the visual evidence source must match
        // when the proposal uses it.
        if (baseline.Kind != currentStep.Kind
            || (!restoring
                && (baseline.ScreenshotFile != currentStep.ScreenshotFile
                    || baseline.RecordingTime != currentStep.RecordingTime
                    || baseline.Intelligence?.Source != currentStep.Intelligence?.Source
                    || (VisualSampleEvidence.UsedBy(_proposedSteps[change.StepID.Value])
                        && !VisualSampleEvidence.MatchesSource(baseline, currentStep)))))
        {
            return false;
        }
        // Never create an attributed author edit by accepting a proposal for
        // an author-owned live step.
        if (currentStep.Intelligence?.Source == IntelligenceSource.Author
            && !_allowReviewedAuthorChanges)
        {
            var proposal = _proposedSteps[change.StepID.Value].Intelligence;
            if (proposal?.Source != IntelligenceSource.Author)
            {
                return false;
            }
        }

        // Finally, the one field this change would overwrite must still equal its original value.
        return change.Kind switch
        {
            DocumentChangeKind.Title => baseline.Title == currentStep.Title,
            DocumentChangeKind.Caption => baseline.Caption == currentStep.Caption,
            DocumentChangeKind.Visibility => baseline.IsSkipped == currentStep.IsSkipped,
            _ => false
        };
    }

    /// <summary>
    /// Records a field change only when the strings differ, with StepNumber as the step's 1-based
    /// position in the original manifest.
    /// </summary>
    private static void Add(DocumentChangeKind kind, string before, string after,
        ref List<DocumentChange> changes, int index, CaptureStep step)
    {
        if (before == after)
        {
            return;
        }
        changes.Add(new DocumentChange
        {
            Id = new DocumentChangeID(kind, step.Id),
            Kind = kind,
            StepID = step.Id,
            StepNumber = index + 1,
            Before = before,
            After = after
        });
    }
}
