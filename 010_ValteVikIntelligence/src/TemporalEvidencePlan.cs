/*
 * Builds one time window per captured action in a recording, then picks evidence frames for each:
 * the last frame before the action and a settled frame after it. Create clips each result window
 * at the recording end, two seconds after the action, and just before the next action. The
 * constructor merges all windows into one sorted list of sample times, and Select scores each step
 * against measured change ratios.
 */
namespace ValteVik.Intelligence;

using ValteVik.Contracts;

public sealed class TemporalEvidencePlan {
    private const double BeforeLead = 0.05;
    private const double AfterDelay = 0.2;
    private const double MaximumResultWindow = 2.0;
    private const double NextActionGuard = 0.05;
    private const double SampleInterval = 0.1;
    private const double StabilityThreshold = 0.015;
    private const int RequiredStableSamples = 3;

    private readonly double _duration;
    private readonly StepWindow[] _windows;

    private TemporalEvidencePlan(double duration, StepWindow[] windows) {
        _duration = duration;
        _windows = windows;
        // Times that round to the same millisecond collapse into one, and because the list is
        // ordered first, the earliest of them is kept.
        SampleTimes = [
            .. windows.SelectMany(SamplingTimes)
                .Order()
                .DistinctBy(time => Math.Round(time * 1_000, MidpointRounding.AwayFromZero))
        ];
    }

    public IReadOnlyList<double> SampleTimes { get; }

    public static TemporalEvidencePlan Create(IEnumerable<CaptureStep> steps, double recordingDuration) {
        if (!double.IsFinite(recordingDuration) || recordingDuration <= 0 || recordingDuration >= TimeSpan.MaxValue.TotalSeconds)
            throw new ArgumentOutOfRangeException(nameof(recordingDuration));

        var actions = steps
            .Where(step => LocalDocumentPlanner.IsCaptured(step.Kind) && step.RecordingTime is { } time && double.IsFinite(time) && time >= 0 && time <= recordingDuration)
            .Select(step => (step.Id, Time: step.RecordingTime!.Value))
            .OrderBy(action => action.Time)
            .ToArray();
        var windows = new StepWindow[actions.Length];
        for (var index = 0; index < actions.Length; index++) {
            var (stepId, actionTime) = actions[index];
            var resultEnd = Math.Min(recordingDuration, actionTime + MaximumResultWindow);
            // For example, actions at 1.0 and 1.15 give resultEnd min(3.0, max(1.0, 1.10)) = 1.10,
            // so ResultStart is min(1.10, 1.2) = 1.10. A next action at 1.03 would leave resultEnd
            // at 1.0, so the step gets no result window.
            if (index + 1 < actions.Length) resultEnd = Math.Min(resultEnd, Math.Max(actionTime, actions[index + 1].Time - NextActionGuard));
            windows[index] = new(stepId, actionTime, Math.Max(0, actionTime - BeforeLead), Math.Min(resultEnd, actionTime + AfterDelay), resultEnd);
        }

        return new(recordingDuration, windows);
    }

    public IReadOnlyDictionary<Guid, TemporalEvidenceSelection> Select(IEnumerable<TemporalFrameSample> frames) {
        // Invalid frames are dropped, and frames sharing an exact time merge into the largest
        // change ratio, so one busy reading at that time is enough to break stability.
        var samples = frames
            .Where(frame => double.IsFinite(frame.RecordingTime) && frame.RecordingTime >= 0 && frame.RecordingTime <= _duration && double.IsFinite(frame.ChangeRatio) && frame.ChangeRatio is >= 0 and <= 1)
            .GroupBy(frame => frame.RecordingTime)
            .Select(group => new TemporalFrameSample(group.Key, group.Max(frame => frame.ChangeRatio)))
            .OrderBy(frame => frame.RecordingTime)
            .ToArray();

        return _windows.ToDictionary(window => window.StepId, window => Select(window, samples));
    }

    private static IEnumerable<double> SamplingTimes(StepWindow window) {
        if (window.BeforeCutoff > 0) yield return Math.Max(0, window.BeforeCutoff - SampleInterval);
        yield return window.BeforeCutoff;
        if (window.ResultStart <= window.ActionTime) yield break;
        // The 0.0001 slack lets a step that lands on ResultEnd despite float drift be emitted; any
        // repeated value is removed by the constructor's deduplication.
        for (var time = window.ResultStart; time <= window.ResultEnd + 0.0001; time += SampleInterval)
            yield return Math.Min(time, window.ResultEnd);
        yield return window.ResultEnd;
    }

    private static TemporalEvidenceSelection Select(StepWindow window, TemporalFrameSample[] samples) {
        // The first frame later than the cutoff, minus one, is the last frame at or before it; -1
        // means there is none.
        var beforeIndex = FrameIndex(samples, window.BeforeCutoff, strictlyAfter: true) - 1;
        var before = beforeIndex >= 0 ? (double?)samples[beforeIndex].RecordingTime : null;
        if (window.ResultStart <= window.ActionTime) return new(before, null, null, 0);

        var firstIndex = FrameIndex(samples, window.ResultStart, strictlyAfter: false);
        double? first = null, last = null;
        var stableSamples = 0;
        for (var index = firstIndex; index < samples.Length; index++) {
            var frame = samples[index];
            if (frame.RecordingTime > window.ResultEnd) break;
            first ??= frame.RecordingTime;
            last = frame.RecordingTime;
            stableSamples = frame.ChangeRatio <= StabilityThreshold ? stableSamples + 1 : 0;
            // Three consecutive frames with change at most 0.015 count as settled, and the third
            // is returned at confidence 0.9; any busier frame resets the count.
            if (stableSamples == RequiredStableSamples) return new(before, first, frame.RecordingTime, 0.9);
        }

        // Without a settled run, the last frame in the window is used at 0.35; an empty window
        // gives 0.
        return new(before, first, last, last is null ? 0 : 0.35);
    }

    /// <summary>
    /// Binary search over time-sorted samples for the first frame at or after target, or strictly
    /// after it when strictlyAfter is set; returns samples.Length if there is none.
    /// </summary>
    private static int FrameIndex(TemporalFrameSample[] samples, double target, bool strictlyAfter) {
        var low = 0;
        var high = samples.Length;
        while (low < high) {
            var middle = low + ((high - low) / 2);
            var frameTime = samples[middle].RecordingTime;
            if (frameTime < target || (strictlyAfter && frameTime == target)) low = middle + 1;
            else high = middle;
        }
        return low;
    }

    private readonly record struct StepWindow(Guid StepId, double ActionTime, double BeforeCutoff, double ResultStart, double ResultEnd);
}
