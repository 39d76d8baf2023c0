/*
 * Configures a ScreenRecorderLib recorder's video encoding and waits for a capture to prove it has
 * started. Apply sets bitrate, the frame rate from RecordingStoragePolicy, and the encoder: HEVC
 * at constant bitrate with the Main profile, or H.264 at unconstrained variable bitrate with the
 * High profile. WaitForFirstFrameAsync races the first-frame task against the recorder's
 * completion task. It returns only when a frame arrives while the recorder is still running. In
 * every other case it throws.
 */
using ValteVik.Windows.Project;
using ScreenRecorderLib;

namespace ValteVik.Windows.Services;

internal static class NativeRecordingQuality
{
    public static void Apply(
        RecorderOptions options,
        RecordingCaptureOutput? output,
        int bitrate)
    {
        options.VideoEncoderOptions.Bitrate = bitrate;
        options.VideoEncoderOptions.Framerate = RecordingStoragePolicy.VideoFrameRate;
        // A null output has no HEVC flag, so it always gets H.264.
        options.VideoEncoderOptions.Encoder = output is not null && output.Value.UsesHevc
            ? new H265VideoEncoder
            {
                BitrateMode = H265BitrateControlMode.CBR,
                EncoderProfile = H265Profile.Main
            }
            : new H264VideoEncoder
            {
                BitrateMode = H264BitrateControlMode.UnconstrainedVBR,
                EncoderProfile = H264Profile.High
            };

        // The frame size is overridden only for HEVC or reduced outputs; otherwise the recorder's
        // own output size is left untouched.
        if (output is { } selectedOutput &&
            (selectedOutput.UsesHevc || selectedOutput.Reduced))
            options.OutputOptions.OutputFrameSize = new ScreenSize(
                selectedOutput.Size.Width,
                selectedOutput.Size.Height);
    }

    public static async Task WaitForFirstFrameAsync(
        Task firstFrame,
        Task completion,
        bool usesHevc,
        CancellationToken token)
    {
        // WhenAny does not throw when a task faults, so only the 15-second timeout or cancellation
        // can throw here.
        await Task.WhenAny(firstFrame, completion)
            .WaitAsync(TimeSpan.FromSeconds(15), token)
            .ConfigureAwait(false);

        // If completion has already finished, the start counts as failed, even when a frame also
        // arrived.
        if (!completion.IsCompleted)
            return;

        try
        {
            // Rethrows the recorder's fault; a completion that ended without a fault falls through
            // to the generic error below.
            await completion.ConfigureAwait(false);
        }
        catch (InvalidOperationException exception) when (
            usesHevc && !firstFrame.IsCompletedSuccessfully)
        {
            // Other InvalidOperationExceptions, and those raised after a frame arrived, propagate
            // unchanged.
            throw new HighResolutionRecordingStartException(exception);
        }

        throw new InvalidOperationException(
            "The recorder ended before the capture was ready.");
    }
}

/// <summary>
/// Identifies failures where the HEVC recording ended before its first frame.
/// </summary>
internal sealed class HighResolutionRecordingStartException(
    Exception cause) : Exception(cause.Message, cause);
