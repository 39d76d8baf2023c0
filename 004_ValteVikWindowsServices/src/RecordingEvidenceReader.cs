/*
 * Turns a screen recording into per-step visual evidence for a baseline. A temporal plan built
 * from the steps and the recording duration supplies sample times. Small frames read at those
 * times are scored by how much the screen changed, and the plan uses those scores to pick before,
 * after and stable times for each step. A second, full-size reader then stages a PNG of each
 * chosen frame through the batch and compares downscaled before and comparison frames to classify
 * the outcome. Steps with no selection or no readable frame are left out of the result.
 */
using System;
using ValteVik.Contracts;
using ValteVik.Intelligence;
using ValteVik.Windows.Project;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace ValteVik.Windows.Services;

public static class RecordingEvidenceReader
{
    /// <summary>
    /// 1 / 15.0 is floating division, so every sampling read gets about 66.7 ms of tolerance rather
    /// than zero.
    /// </summary>
    private static readonly TimeSpan SampleTolerance = TimeSpan.FromSeconds(1 / 15.0);

    public static async Task<IReadOnlyDictionary<Guid, RecordingEvidenceUpdate>> PrepareAsync(
        RecordingEvidenceBatch batch,
        CancellationToken token)
    {
        var updates = new Dictionary<Guid, RecordingEvidenceUpdate>();
        // No duration, an empty plan or no samples each yield an empty dictionary, never null.
        if (batch.Baseline.RecordingDuration is not { } duration)
        {
            return updates;
        }
        var plan = TemporalEvidencePlan.Create(batch.Baseline.Steps, duration);
        if (plan.SampleTimes.Count == 0)
        {
            return updates;
        }
        var samples = await SampleAsync(batch.RecordingPath, plan.SampleTimes, token).ConfigureAwait(false);
        if (samples.Count == 0)
        {
            return updates;
        }
        var selections = plan.Select(samples);
        // Evidence frames come from this uncapped reader, which is opened after the capped
        // sampling reader has already been disposed.
        using var full = await RecordingFrameReader.OpenScreenAsync(batch.RecordingPath, token).ConfigureAwait(false);
        foreach (var step in batch.Baseline.Steps)
        {
            token.ThrowIfCancellationRequested();
            if (!selections.TryGetValue(step.Id, out var selection))
            {
                continue;
            }
            // Before is staged with confidence 1 and after with 0.8, while stable carries the
            // plan's own confidence; each kind can come back null on its own.
            var before = await PrepareFrameAsync(
                full,
                batch,
                step.Id,
                RecordingEvidenceFrameKind.StepBefore,
                selection.BeforeTime,
                1,
                token).ConfigureAwait(false);
            var after = await PrepareFrameAsync(
                full,
                batch,
                step.Id,
                RecordingEvidenceFrameKind.StepAfter,
                selection.AfterTime,
                .8,
                token).ConfigureAwait(false);
            var stable = await PrepareFrameAsync(
                full,
                batch,
                step.Id,
                RecordingEvidenceFrameKind.StepStable,
                selection.StableTime,
                selection.StableConfidence,
                token).ConfigureAwait(false);
            if (before is null && after is null && stable is null)
            {
                continue;
            }
            var evidence = new StepVisualEvidence
            {
                Before = before?.Frame,
                After = after?.Frame,
                Stable = stable?.Frame
            };
            // The change is measured from before to stable, falling back to after; without a
            // before frame, or without both later frames, the update carries no classified
            // outcome.
            var comparison = stable ?? after;
            var change = before is not null && comparison is not null
                ? RecordingFrameChange.Observe(
                    before.Pixels,
                    comparison.Pixels,
                    comparison.SourceWidth,
                    comparison.SourceHeight)
                : (VisualChangeObservation?)null;
            updates.Add(step.Id, new RecordingEvidenceUpdate(
                evidence,
                change is { } observation ? OutcomeEvidenceClassifier.Classify(step, observation) : null));
        }
        return updates;
    }

    /// <summary>
    /// Downscales each accepted frame to 64 by 36 and scores it against the previous one, with the
    /// first scoring 1. Frames that are not later than the last accepted one are skipped, so plan
    /// times of 2.00 and 2.03 s that snap to the same frame give one sample.
    /// </summary>
    private static async Task<List<TemporalFrameSample>> SampleAsync(
        string path,
        IReadOnlyList<double> times,
        CancellationToken token)
    {
        using var reader = await RecordingFrameReader.OpenScreenAnalysisAsync(path, token).ConfigureAwait(false);
        var samples = new List<TemporalFrameSample>(times.Count);
        byte[]? previous = null;
        var previousTime = TimeSpan.MinValue;
        foreach (var seconds in times)
        {
            token.ThrowIfCancellationRequested();
            var time = ToSampleTime(seconds);
            var frame = await reader.ReadNearestAsync(time, SampleTolerance, token).ConfigureAwait(false);
            if (frame is null || frame.RecordingTime <= previousTime)
            {
                continue;
            }
            var changed = Resample(frame, 64, 36);
            samples.Add(new TemporalFrameSample(
                frame.RecordingTime.TotalSeconds,
                previous is null ? 1 : RecordingFrameChange.MeasureRatio(previous, changed)));
            previous = changed;
            previousTime = frame.RecordingTime;
        }
        return samples;
    }

    /// <summary>
    /// Reads the exact frame with zero tolerance and stages its PNG under the frame's actual
    /// recording time. It returns the staged record with a 160 by 90 copy and the upright size for
    /// comparison.
    /// </summary>
    private static async Task<PreparedFrame?> PrepareFrameAsync(
        RecordingFrameReader reader,
        RecordingEvidenceBatch batch,
        Guid step,
        RecordingEvidenceFrameKind kind,
        double? time,
        double confidence,
        CancellationToken token)
    {
        if (time is not { } seconds)
        {
            return null;
        }
        var frame = await reader.ReadNearestAsync(ToSampleTime(seconds), TimeSpan.Zero, token).ConfigureAwait(false);
        if (frame is null)
        {
            return null;
        }
        using var png = await frame.EncodePngAsync(token).ConfigureAwait(false);
        using var input = png.AsStreamForRead();
        var stored = await batch.StageFrameAsync(
            step,
            kind,
            frame.RecordingTime.TotalSeconds,
            confidence,
            input,
            token).ConfigureAwait(false);
        var (width, height) = frame.UprightSize;
        return new PreparedFrame(
            stored,
            Resample(frame, 160, 90),
            width,
            height);
    }

    /// <summary>
    /// Maps each target pixel centre into upright source coordinates, then into the stored buffer
    /// through the rotation. Resampling a 1920-wide source to 160, target x 0 lands at 0.5 * 1920 /
    /// 160 - 0.5 = 5.5, between columns 5 and 6.
    /// </summary>
    private static byte[] Resample(DecodedRecordingFrame frame, int width, int height)
    {
        var (sourceWidth, sourceHeight) = frame.UprightSize;
        var pixels = new byte[width * height * 4];
        for (var y = 0; y < height; y++)
        {
            var sourceY = (y + .5) * sourceHeight / height - .5;
            for (var x = 0; x < width; x++)
            {
                var sourceX = (x + .5) * sourceWidth / width - .5;
                // Inverts the stored rotation, so under Clockwise180Degrees upright (0, 0) reads
                // stored (Width - 1, Height - 1); any other value is treated as unrotated.
                var (stored, storedY) = frame.Rotation switch
                {
                    global::Windows.Graphics.Imaging.BitmapRotation.Clockwise90Degrees =>
                        (sourceY, frame.Height - 1 - sourceX),
                    global::Windows.Graphics.Imaging.BitmapRotation.Clockwise180Degrees =>
                        (frame.Width - 1 - sourceX, frame.Height - 1 - sourceY),
                    global::Windows.Graphics.Imaging.BitmapRotation.Clockwise270Degrees =>
                        (frame.Width - 1 - sourceY, sourceX),
                    _ => (sourceX, sourceY)
                };
                InterpolatePixel(frame, stored, storedY, pixels.AsSpan((y * width + x) * 4, 4));
            }
        }
        return pixels;
    }

    /// <summary>
    /// Blends the four neighbours of (x, y) for the first three bytes and forces the fourth byte to
    /// 255. Clamping brings coordinates such as -0.5 into range, so the int casts truncate
    /// nonnegative values. At the last column or row, right or bottom repeat the same pixel.
    /// </summary>
    private static void InterpolatePixel(DecodedRecordingFrame frame, double x, double y, Span<byte> pixel)
    {
        x = Math.Clamp(x, 0, frame.Width - 1);
        y = Math.Clamp(y, 0, frame.Height - 1);
        var left = (int)x;
        var top = (int)y;
        var right = Math.Min(left + 1, frame.Width - 1);
        var bottom = Math.Min(top + 1, frame.Height - 1);
        var dx = x - left;
        var dy = y - top;
        var topLeft = (top * frame.Width + left) * 4;
        var topRight = (top * frame.Width + right) * 4;
        var bottomLeft = (bottom * frame.Width + left) * 4;
        var bottomRight = (bottom * frame.Width + right) * 4;
        for (var channel = 0; channel < 3; channel++)
        {
            var upper = (1 - dx) * frame.Pixels[topLeft + channel] + dx * frame.Pixels[topRight + channel];
            var lower = (1 - dx) * frame.Pixels[bottomLeft + channel] + dx * frame.Pixels[bottomRight + channel];
            pixel[channel] = (byte)Math.Round((1 - dy) * upper + dy * lower);
        }
        pixel[3] = 255;
    }

    /// <summary>
    /// Rounds to the nearest tick, so 1.5 s becomes 15,000,000 ticks.
    /// </summary>
    private static TimeSpan ToSampleTime(double seconds) => TimeSpan.FromTicks(
        (long)Math.Round(seconds * TimeSpan.TicksPerSecond));

    private sealed record PreparedFrame(
        VisualEvidenceFrame Frame,
        byte[] Pixels,
        int SourceWidth,
        int SourceHeight);
}
