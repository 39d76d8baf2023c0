/*
 * Merges a cloud intelligence response into a local session manifest, and runs one debounced cloud
 * refinement at a time for a single session. Apply may rename the draft, then rewrites title,
 * caption, skip flag and intelligence for each step the response names, except manual overrides.
 * It reorders captured steps when the response lists exactly the captured set, and then rebuilds
 * flow relations across kept captured steps. The live planner cancels any earlier job under a lock
 * and waits out a debounce delay. It asks CloudDocumentPlanner for a refinement and hands Applied
 * results to the apply callback. The shared state moves only while the job still owns the active
 * slot, and listeners are notified outside the lock.
 */
using System.Diagnostics;
using ValteVik.Contracts;

namespace ValteVik.Intelligence;

/// <summary>
/// Applies a validated cloud intelligence response over the local draft,
/// leaving manually overridden and user-edited steps untouched.
/// </summary>
public static class IntelligenceResponseApplier
{
    /// <summary>
    /// Builds a new manifest from localDraft without changing it: steps are copied into a fresh
    /// list, replaced via with-expressions, reordered, relinked, and returned on the draft record.
    /// </summary>
    public static SessionManifest Apply(
        IntelligenceResponse response,
        SessionManifest localDraft,
        string? localPresentationLanguage = null,
        IReadOnlySet<Guid>? visualStepIds = null)
    {
        // Throws before any change is made, so an unknown protocol never yields a partly merged
        // manifest.
        if (response.ProtocolVersion != 1)
            throw new InvalidDataException("The intelligence response uses an unsupported protocol version.");

        // Derived summaries use the presentation language when one is given, otherwise the draft's
        // source language.
        var localText = new LocalPlannerText(localPresentationLanguage ?? localDraft.SourceLanguage);
        var draft = localDraft;
        // The cloud title replaces only a name with one of these prefixes or a deterministically
        // produced name; a null or empty limited title keeps the existing name.
        if (draft.Name.StartsWith("ValteVik ", StringComparison.Ordinal)
            || draft.Name.StartsWith("Action Capture ", StringComparison.Ordinal)
            || draft.NameIntelligenceSource == IntelligenceSource.Deterministic)
        {
            var title = IntelligenceRequestBuilder.Limited(response.DocumentTitle, 120);
            if (title is { Length: > 0 })
            {
                draft = draft with
                {
                    Name = title,
                    NameIntelligenceSource = IntelligenceSource.Cloud
                };
            }
        }

        // A null step list counts as empty; when several updates share an Id, only the first one
        // is used.
        var updates = (response.Steps ?? [])
            .GroupBy(update => update.Id)
            .ToDictionary(group => group.Key, group => group.First());
        // Only captured step IDs may be the target of a cloud flow relation; ValidatedRelation
        // checks against this set.
        var capturedIDs = localDraft.Steps
            .Where(step => LocalDocumentPlanner.IsCaptured(step.Kind))
            .Select(step => step.Id)
            .ToHashSet();
        var refined = draft.Steps.ToList();
        for (var index = 0; index < refined.Count; index++)
        {
            var step = refined[index];
            // Manual overrides are left fully untouched, even when the response carries an update
            // for them.
            if (step.Intelligence?.Source == IntelligenceSource.ManualOverride)
                continue;
            // Steps the response does not mention keep their current content and intelligence.
            if (!updates.TryGetValue(step.Id, out var update))
                continue;
            // A step is treated as user-edited when ConfirmedNoOp returns a value; such a step is
            // forced to skipped and keeps its previous intelligence.
            var userEdited = IntelligenceRequestBuilder.ConfirmedNoOp(step) is not null;
            // A null or empty limited title or caption keeps the old text; Keep null keeps the
            // skip flag, Keep false skips, Keep true unskips.
            var updatedStep = step with
            {
                Title = string.IsNullOrEmpty(IntelligenceRequestBuilder.Limited(update.Title, 200))
                    ? step.Title
                    : IntelligenceRequestBuilder.Limited(update.Title, 200),
                Caption = string.IsNullOrEmpty(IntelligenceRequestBuilder.Limited(update.Caption, 1000))
                    ? step.Caption
                    : IntelligenceRequestBuilder.Limited(update.Caption, 1000),
                IsSkipped = userEdited || (update.Keep is { } keep ? !keep : step.IsSkipped)
            };
            if (!userEdited)
            {
                var existing = step.Intelligence;
                // A null visualStepIds set allows visual evidence for no step.
                var visualEvidenceAllowed = visualStepIds?.Contains(step.Id) == true;
                // Because && binds tighter than ||, the last term means an outcome evidence kind
                // exists and is not TranscriptText; when all three fail, ObservedResult is set to
                // null.
                var outcomeEvidenceAllowed = step.OutcomeTarget is not null
                    || visualEvidenceAllowed
                    || step.OutcomeEvidence?.Kind is { } outcomeKind
                    && outcomeKind != OutcomeEvidenceKind.TranscriptText;
                var evidenceAllowed = SemanticSummary.AllowedCloudEvidenceSources(step);
                if (visualEvidenceAllowed)
                    evidenceAllowed.Add(IntelligenceEvidenceSource.VisibleText);
                // Response evidence is filtered to the allowed sources and de-duplicated, keeping
                // the response's order.
                var evidence = (update.EvidenceSources ?? [])
                    .Where(evidenceAllowed.Contains)
                    .Distinct()
                    .ToList();
                // With existing intelligence the filtered old list is used even when it is empty;
                // SemanticSummary.EvidenceSources is used only when the step had no intelligence.
                if (evidence.Count == 0)
                    evidence = existing?.EvidenceSources.Where(evidenceAllowed.Contains).ToList()
                        ?? SemanticSummary.EvidenceSources(step);
                if (visualEvidenceAllowed
                    && !evidence.Contains(IntelligenceEvidenceSource.VisibleText))
                    evidence.Add(IntelligenceEvidenceSource.VisibleText);
                // TypedContentRedacted is added to every cloud-applied evidence list.
                if (!evidence.Contains(IntelligenceEvidenceSource.TypedContentRedacted))
                    evidence.Add(IntelligenceEvidenceSource.TypedContentRedacted);
                // Confidence defaults to 0.8 when missing, NaN or infinite, and is otherwise
                // clamped, so 1.7 becomes 1 and -0.2 becomes 0; ActionTarget and ObservedResult
                // fall back from the response to the existing value to a derived summary.
                updatedStep = updatedStep with
                {
                    Intelligence = new StepIntelligence
                    {
                        Source = IntelligenceSource.Cloud,
                        Confidence = double.IsFinite(update.Confidence ?? 0.8)
                            ? Math.Clamp(update.Confidence ?? 0.8, 0, 1)
                            : 0.8,
                        Reason = IntelligenceRequestBuilder.Limited(update.Reason, 240),
                        ActionTarget = IntelligenceRequestBuilder.Limited(update.ActionTarget, 200)
                            ?? existing?.ActionTarget
                            ?? SemanticSummary.ActionTarget(step, localText),
                        ObservedResult = outcomeEvidenceAllowed
                            ? IntelligenceRequestBuilder.Limited(update.ObservedResult, 500)
                                ?? existing?.ObservedResult
                                ?? SemanticSummary.ObservedResult(step, localText)
                            : null,
                        FlowRelation = ValidatedRelation(update.FlowRelation, step.Id, capturedIDs)
                            ?? existing?.FlowRelation,
                        EvidenceSources = evidence
                    }
                };
            }
            refined[index] = updatedStep;
        }
        // Runs after all per-step updates, so reordering moves the already updated steps.
        refined = OrderedSteps(refined, response.Steps ?? []);
        // Rewrites FlowRelation again for every kept captured step that has intelligence and is
        // not a manual override, replacing the relations set in the loop above.
        NormalizeKeptRelations(refined);
        return draft with { Steps = refined };
    }

    /// <summary>
    /// Turns a response relation into a step relation, or null when it cannot be used.
    /// </summary>
    private static StepFlowRelation? ValidatedRelation(
        IntelligenceFlowRelation? relation,
        Guid stepID,
        HashSet<Guid> capturedIDs)
    {
        if (relation is null)
            return null;
        if (relation.RelatedStepID is { } relatedID)
        {
            // A step may not relate to itself or to a step that is not captured.
            if (relatedID == stepID || !capturedIDs.Contains(relatedID))
                return null;
            return new StepFlowRelation
            {
                Kind = relation.Kind,
                RelatedStepID = relatedID
            };
        }
        // Without a related step, only StartsSequence is meaningful; any other kind is dropped.
        return relation.Kind == StepFlowRelationKind.StartsSequence
            ? new StepFlowRelation { Kind = relation.Kind }
            : null;
    }

    /// <summary>
    /// Applies the response's order to captured steps only when the response names every captured
    /// step; otherwise the list is returned as it is.
    /// </summary>
    private static List<CaptureStep> OrderedSteps(
        List<CaptureStep> steps,
        IReadOnlyList<IntelligenceResponseStep> output)
    {
        var capturedIDs = steps.Where(step => LocalDocumentPlanner.IsCaptured(step.Kind)).Select(step => step.Id).ToHashSet();
        var seen = new HashSet<Guid>();
        // Uncaptured IDs and repeated IDs are ignored, so a duplicated Id counts only at its first
        // position.
        var responseOrder = output
            .Select(update => update.Id)
            .Where(id => capturedIDs.Contains(id) && seen.Add(id))
            .ToList();
        if (!seen.SetEquals(capturedIDs) || responseOrder.Count != capturedIDs.Count)
            return steps;

        var byID = steps.ToDictionary(step => step.Id);
        var next = 0;
        // Non-captured steps stay at their indexes and captured slots are refilled in response
        // order; for steps [A, note, B] and response [B, A] the result is [B, note, A]. The list
        // is changed in place.
        for (var index = 0; index < steps.Count; index++)
        {
            if (LocalDocumentPlanner.IsCaptured(steps[index].Kind))
                steps[index] = byID[responseOrder[next++]];
        }
        return steps;
    }

    /// <summary>
    /// Chains kept captured steps: the first starts a sequence, and each later one appends to the
    /// previous kept captured step.
    /// </summary>
    private static void NormalizeKeptRelations(List<CaptureStep> steps)
    {
        Guid? context = null;
        for (var index = 0; index < steps.Count; index++)
        {
            var step = steps[index];
            // Skipped and non-captured steps neither receive a relation nor become the context;
            // for [A, B skipped, C], C appends to A.
            if (!LocalDocumentPlanner.IsCaptured(step.Kind) || step.IsSkipped)
                continue;
            // A manual override keeps its own relation but still becomes the context for the next
            // step.
            if (step.Intelligence?.Source == IntelligenceSource.ManualOverride)
            {
                context = step.Id;
                continue;
            }
            var relation = context is null
                ? new StepFlowRelation { Kind = StepFlowRelationKind.StartsSequence }
                : new StepFlowRelation
                {
                    Kind = StepFlowRelationKind.AppendsTo,
                    RelatedStepID = context
                };
            // A step without intelligence gets no relation, yet the following step still appends
            // to it.
            if (step.Intelligence is not null)
                steps[index] = step with { Intelligence = step.Intelligence with { FlowRelation = relation } };
            context = step.Id;
        }
    }
}

/// <summary>
/// Owns the single currently valid refinement. Scheduling a new snapshot
/// cancels older work and starts a debounced job. Each job is linked to both
/// the caller's token and the preferences lifetime, so either one stops it.
/// </summary>
public sealed class LiveCloudDocumentPlanner : IDisposable
{
    /// <summary>
    /// The session this planner serves; snapshots of any other session are ignored.
    /// </summary>
    private readonly Guid _sessionId;
    private readonly CloudDocumentPlanner _planner;
    private readonly Func<SessionManifest, CloudPlanningResult, CancellationToken, Task<bool>> _apply;
    private readonly TimeSpan _debounce;
    /// <summary>
    /// Guards _active, _state and _disposed; every read and write of them happens under this lock.
    /// </summary>
    private readonly object _gate = new();
    /// <summary>
    /// The only job whose transitions and results still count; replacing or clearing it makes older
    /// jobs inert.
    /// </summary>
    private Job? _active;
    private LiveCloudPlanningState _state;
    private bool _disposed;

    public LiveCloudDocumentPlanner(
        Guid sessionId,
        Func<SessionManifest, CloudPlanningResult, CancellationToken, Task<bool>> apply,
        CloudDocumentPlanner? planner = null,
        TimeSpan? debounce = null)
    {
        _sessionId = sessionId;
        _apply = apply ?? throw new ArgumentNullException(nameof(apply));
        _planner = planner ?? new CloudDocumentPlanner();
        _debounce = debounce ?? TimeSpan.FromSeconds(1.2);
        // A zero debounce is allowed, while a negative one throws.
        ArgumentOutOfRangeException.ThrowIfLessThan(_debounce, TimeSpan.Zero);
    }

    /// <summary>
    /// Raised outside the lock, and can come from a thread-pool thread once a job has awaited.
    /// </summary>
    public event Action? StateChanged;

    /// <summary>Read-only state for settings and recording UI; never exposes credentials or captured content.</summary>
    public LiveCloudPlanningState State
    {
        get
        {
            lock (_gate)
                return _state;
        }
    }

    /// <summary>
    /// The returned task finishes when the scheduled job ends, or at once when no job is started.
    /// </summary>
    public Task ScheduleAsync(
        SessionManifest snapshot,
        CloudIntelligenceConfiguration? configuration,
        IntelligencePreferences preferences,
        CancellationToken token = default)
    {
        Job? active;
        bool stateChanged;
        lock (_gate)
        {
            // After Dispose, or for a different session, calls do nothing and the current state
            // stays.
            if (_disposed || snapshot.Id != _sessionId)
                return Task.CompletedTask;
            // The earlier job is cancelled even when no new job replaces it.
            _active?.Cancel();
            // No job runs for a finished session, a missing configuration, an already cancelled
            // token or lifetime, or a session without captured steps; the state becomes Local.
            active = snapshot.IsFinished
                || configuration is null
                || token.IsCancellationRequested
                || configuration.PreferencesLifetime.IsCancellationRequested
                || !snapshot.Steps.Any(step => LocalDocumentPlanner.IsCaptured(step.Kind))
                    ? null
                    : new Job(token, configuration.PreferencesLifetime);
            _active = active;
            // Planning is reported at once, before the debounce delay ends.
            stateChanged = SetState(active is null ? LiveCloudPlanningState.Local : LiveCloudPlanningState.Planning);
        }
        if (stateChanged)
            NotifyStateChanged();
        if (active is null)
            return Task.CompletedTask;
        // Snapshot the mutable lists immediately so later edits cannot reach
        // the baseline while the task waits.
        return RunAsync(active,
            snapshot with { Steps = [.. snapshot.Steps], Tags = [.. snapshot.Tags] },
            configuration!,
            preferences);
    }

    private async Task RunAsync(
        Job job,
        SessionManifest baseline,
        CloudIntelligenceConfiguration configuration,
        IntelligencePreferences preferences)
    {
        try
        {
            // A newer schedule, CancelPending or Dispose cancels this delay, which ends the job
            // through the OperationCanceledException handler.
            await Task.Delay(_debounce, job.Token).ConfigureAwait(false);
            // A job that lost ownership or was cancelled stops before calling the provider.
            if (!Transition(job, LiveCloudPlanningState.Planning))
                return;
            var result = await _planner.RefineAsync(baseline, configuration, preferences, job.Token).ConfigureAwait(false);
            // Only an Applied result reaches the callback; the job ends Completed when the callback
            // took it, and Fallback for any other disposition.
            var applied = false;
            if (result.Disposition == CloudPlanningDisposition.Applied)
            {
                if (!Transition(job, LiveCloudPlanningState.Refreshing))
                    return;
                // The callback gets the baseline copy taken at scheduling time, not the caller's
                // later manifest.
                applied = await _apply(baseline, result, job.Token).ConfigureAwait(false);
            }
            // A successful final transition releases ownership here, so the finally block does not
            // overwrite Completed or Fallback with its own Fallback.
            if (Transition(job, applied ? LiveCloudPlanningState.Completed : LiveCloudPlanningState.Fallback))
            {
                lock (_gate)
                    if (ReferenceEquals(_active, job))
                        _active = null;
            }
        }
        catch (OperationCanceledException) when (job.Token.IsCancellationRequested)
        {
            // Ownership may already reference a newer job; it is released below only if it does not.
        }
        catch (Exception error)
        {
            // Only the exception type name is logged.
            Trace.TraceWarning(
                "Live document refinement could not be applied ({0}).",
                error.GetType().Name);
            Transition(job, LiveCloudPlanningState.Fallback);
        }
        finally
        {
            // A job that still owns here failed or was cancelled through its own tokens; it gives
            // up ownership before its source is disposed, and the state falls back.
            bool stateChanged = false;
            lock (_gate)
                if (ReferenceEquals(_active, job))
                {
                    _active = null;
                    stateChanged = SetState(LiveCloudPlanningState.Fallback);
                }
            if (stateChanged)
                NotifyStateChanged();
            // Runs on every path, after the state update, so the token source is disposed once the
            // job has finished using it.
            await job.DisposeAsync().ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Returns false when the job was superseded or cancelled; callers then stop without touching
    /// the state.
    /// </summary>
    private bool Transition(Job job, LiveCloudPlanningState state)
    {
        bool stateChanged;
        lock (_gate)
        {
            if (!ReferenceEquals(_active, job) || job.Token.IsCancellationRequested)
                return false;
            stateChanged = SetState(state);
        }
        if (stateChanged)
            NotifyStateChanged();
        return true;
    }

    /// <summary>
    /// Callers must hold _gate; it returns whether the value changed so listeners hear only real
    /// changes.
    /// </summary>
    private bool SetState(LiveCloudPlanningState state)
    {
        if (_state == state)
            return false;
        _state = state;
        return true;
    }

    private void NotifyStateChanged()
    {
        // Listener failures must not escape into the scheduling or refinement path.
        try { StateChanged?.Invoke(); }
        catch (Exception error)
        {
            Trace.TraceWarning(
                "Live document status notification failed ({0}).",
                error.GetType().Name);
        }
    }

    /// <summary>
    /// Does nothing when no job is active; otherwise the running job finds itself no longer owner
    /// and its results are discarded.
    /// </summary>
    public void CancelPending()
    {
        bool stateChanged;
        lock (_gate)
        {
            if (_active is null)
                return;
            _active.Cancel();
            _active = null;
            // A just-cancelled provider attempt has no currently valid result;
            // the app shows its fully populated local document as Fallback.
            stateChanged = SetState(LiveCloudPlanningState.Fallback);
        }
        if (stateChanged)
            NotifyStateChanged();
    }

    /// <summary>
    /// Repeated calls do nothing after the first. Dispose does not wait for a running job; that job
    /// disposes its own token source in RunAsync's finally block.
    /// </summary>
    public void Dispose()
    {
        bool stateChanged;
        lock (_gate)
        {
            if (_disposed)
                return;
            _disposed = true;
            _active?.Cancel();
            _active = null;
            stateChanged = SetState(LiveCloudPlanningState.Local);
        }
        if (stateChanged)
            NotifyStateChanged();
    }

    /// <summary>
    /// Merge helper that forwards to the canonical application rule.
    /// </summary>
    public static SessionManifest Merge(
        SessionManifest current,
        SessionManifest baseline,
        SessionManifest refined,
        IReadOnlySet<Guid>? staleVisualSources = null)
    {
        // The merge is always performed with finalized set to false here.
        return CaptureCloudPlanMerge.Apply(
            current,
            baseline,
            refined,
            finalized: false,
            staleVisualSources: staleVisualSources);
    }

    /// <summary>
    /// Wraps one linked token source; cancelling either the caller's token or the preferences
    /// lifetime cancels the job.
    /// </summary>
    private sealed class Job
    {
        private readonly CancellationTokenSource _source;
        /// <summary>
        /// Holds the CancelAsync task so DisposeAsync can wait for cancellation callbacks before
        /// disposing the source.
        /// </summary>
        private Task _cancelled = Task.CompletedTask;

        public Job(CancellationToken token, CancellationToken preferences)
        {
            _source = CancellationTokenSource.CreateLinkedTokenSource(token, preferences);
        }

        public CancellationToken Token => _source.Token;

        public void Cancel() => _cancelled = _source.CancelAsync();

        public async ValueTask DisposeAsync()
        {
            try { await _cancelled.ConfigureAwait(false); }
            // Failures of cancellation callbacks are reported, not rethrown.
            catch (AggregateException error)
            {
                Trace.TraceWarning(
                    "Live document cancellation callback failed ({0}).",
                    error.GetType().Name);
            }
            finally { _source.Dispose(); }
        }
    }
}
