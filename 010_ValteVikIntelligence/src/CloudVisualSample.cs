/*
 * Picks up to four screenshots from a session for cloud visual analysis, loads them through the
 * configured loader, and keeps only small, valid PNGs keyed by step id. Loading runs under its own
 * short time budget, and running out of it yields whatever samples were accepted so far.
 * StillCurrentAsync is a later filter that drops samples whose IsCurrentAsync check now returns
 * false.
 */
using ValteVik.Contracts;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ValteVik.Intelligence;

public sealed record CloudVisualSample(
    byte[] Png, Func<CancellationToken, Task<bool>> IsCurrentAsync)
{
    /// <summary>
    /// Neither width nor height may exceed this, checked against the PNG header in LoadAsync.
    /// </summary>
    public const int MaximumDimension = 1_280;
    public const int MaximumBytes = 2 * 1_024 * 1_024;

    public Func<bool>? IsMediaCurrent { get; init; }
}

internal static class CloudVisualSamples
{
    public const int MaximumCount = 4;

    /// <summary>
    /// Returns an empty dictionary when visual analysis is off or no loader is configured.
    /// </summary>
    internal static async Task<Dictionary<Guid, CloudVisualSample>> LoadAsync(
        SessionManifest source, SessionManifest localDraft, IntelligenceRequest request,
        CloudIntelligenceConfiguration configuration, CancellationToken token)
    {
        var originals = new Dictionary<Guid, CloudVisualSample>();
        if (!configuration.AllowsVisualAnalysis || configuration.LoadVisualSample is not { } loader)
            return originals;
        // The budget is the smaller of 3 seconds and a third of the planning timeout; with a 6
        // second timeout that gives 2 seconds.
        using var attemptBudget = CancellationTokenSource.CreateLinkedTokenSource(token);
        attemptBudget.CancelAfter(TimeSpan.FromTicks(Math.Min(
            TimeSpan.FromSeconds(3).Ticks, configuration.PlanningTimeout.Ticks / 3L)));
        // A step qualifies only if the request has not confirmed it as a no-op and the local draft
        // still has it unskipped.
        var eligible = request.Steps.Where(step => step.ConfirmedNoOp is null)
            .Select(step => step.Id).ToHashSet();
        eligible.IntersectWith(localDraft.Steps.Where(step => !step.IsSkipped).Select(step => step.Id));
        // Steps rank by Priority, highest first, with earlier captures winning ties.
        var candidates = source.Steps
            .Where(step => eligible.Contains(step.Id)
                && !step.IsSkipped && step.ScreenshotFile is not null)
            .OrderByDescending(Priority).ThenBy(step => step.CapturedAt).Take(MaximumCount);
        // A timeout of the attempt budget alone is swallowed, so partial results are returned,
        // while cancellation by the caller's token still propagates.
        try
        {
            foreach (var step in candidates)
            {
                attemptBudget.Token.ThrowIfCancellationRequested();
                var sample = await loader(source, step, attemptBudget.Token)
                    .WaitAsync(attemptBudget.Token).ConfigureAwait(false);
                // A null sample, an empty or oversized PNG, an unreadable header or a dimension
                // over the limit just drops that step.
                if (sample?.Png is { Length: > 0 and <= CloudVisualSample.MaximumBytes }
                    && BrandLogoPng.TryReadDimensions(sample.Png, out var width, out var height)
                    && width <= CloudVisualSample.MaximumDimension && height <= CloudVisualSample.MaximumDimension)
                    originals.Add(step.Id, sample);
            }
        }
        catch (OperationCanceledException) when (
            !token.IsCancellationRequested && attemptBudget.IsCancellationRequested) { }
        return originals;
    }

    internal static async Task<Dictionary<Guid, CloudVisualSample>> StillCurrentAsync(
        Dictionary<Guid, CloudVisualSample> samples, CancellationToken token)
    {
        var current = new Dictionary<Guid, CloudVisualSample>();
        foreach (var (id, sample) in samples)
            if (await sample.IsCurrentAsync(token).ConfigureAwait(false))
                current.Add(id, sample);
        // Ensures cancellation is reported even when every check completed.
        token.ThrowIfCancellationRequested();
        return current;
    }

    /// <summary>
    /// Scores range from 0 to 4: outcome evidence adds 2, a text annotation adds 1, and a secure
    /// field at the target or the outcome target adds 1.
    /// </summary>
    private static int Priority(CaptureStep step) =>
        (step.OutcomeEvidence is null ? 0 : 2)
            + (step.Annotations.Any(annotation => annotation.Kind == AnnotationKind.Text) ? 1 : 0)
            + (SensitiveContentDetector.IsSecureField(step.Target)
                || SensitiveContentDetector.IsSecureField(step.OutcomeTarget) ? 1 : 0);
}
