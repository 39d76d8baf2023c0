/*
 * Estimates the disk space a video recording needs and compares it with the free space on the
 * target volume. A bitrate is derived from the frame size, or taken from a default, and optionally
 * raised by the camera stream. EstimateVideoBytes turns that bitrate into bytes over a planned
 * hour plus container overhead. Evaluate adds a fixed reserve and classifies the result. Free
 * space that cannot be read yields Unknown rather than a failure. The exception type renders a
 * decision into a message.
 */
namespace ValteVik.Windows.Services
{
    public sealed record RecordingStorageDecision(
        RecordingStorageDecisionKind Kind,
        long? AvailableBytes,
        long EstimatedVideoBytes,
        long RequiredBytes);

    public static class RecordingStoragePolicy
    {
        /// <summary>
        /// Serves both as the default bitrate and as the lower clamp bound in VideoBitrateForFrame.
        /// </summary>
        public const int VideoBitrate = 8_000_000;

        public const int MaximumVideoBitrate = 80_000_000;

        public const int VideoFrameRate = 30;
        public const int CameraBitrate = 2_500_000;
        public const double PlannedDurationSeconds = 3_600;
        /// <summary>
        /// A percentage multiplier, so estimates are scaled by 1.12.
        /// </summary>
        public const int ContainerOverheadPercent = 112;
        public const long SafetyReserveBytes = 1024L * 1024 * 1024;

        public static RecordingStorageDecision Evaluate(
            long? availableBytes,
            int bitRate = VideoBitrate,
            double durationSeconds = PlannedDurationSeconds)
        {
            var estimatedBytes = EstimateVideoBytes(bitRate, durationSeconds);
            var requiredBytes = SaturatingAdd(estimatedBytes, SafetyReserveBytes);

            // A known free space exactly equal to the requirement counts as Available.
            var kind = availableBytes is null
                ? RecordingStorageDecisionKind.Unknown
                : availableBytes.Value >= requiredBytes
                    ? RecordingStorageDecisionKind.Available
                    : RecordingStorageDecisionKind.InsufficientSpace;

            return new RecordingStorageDecision(
                kind,
                availableBytes,
                estimatedBytes,
                requiredBytes);
        }

        /// <summary>
        /// Bits per second equal even-floored width times height times 30 / 4, clamped to 8–80
        /// Mbit/s; 1920x1080 gives 15,552,000, 3840x2160 gives 62,208,000, and 640x480 gives
        /// 2,304,000, which is raised to 8,000,000.
        /// </summary>
        public static int VideoBitrateForFrame(double width, double height)
        {
            // Non-finite sizes, or sizes below 2, fall back to the default bitrate instead of
            // reaching the clamp.
            if (!double.IsFinite(width) || !double.IsFinite(height) || width < 2 || height < 2)
                return VideoBitrate;

            var evenWidth = Math.Floor(width / 2) * 2;
            var evenHeight = Math.Floor(height / 2) * 2;
            var minimum = 8_000_000;
            var maximum = MaximumVideoBitrate;
            var bitsPerSecond = evenWidth * evenHeight * VideoFrameRate / 4;

            return (int)Math.Clamp(bitsPerSecond, minimum, maximum);
        }

        public static RecordingStorageDecision EvaluateVolume(
            string storageRoot,
            bool includesCamera = false,
            int videoBitrate = VideoBitrate)
        {
            // With the defaults and a camera, this is 8,000,000 + 2,500,000 = 10,500,000 bits per
            // second.
            var totalRequestedBitrate = videoBitrate + (includesCamera ? CameraBitrate : 0);
            try
            {
                // Creates the folder as a side effect; a path that cannot be created ends up in
                // the catch below and yields Unknown.
                Directory.CreateDirectory(storageRoot);
                var root = Path.GetPathRoot(Path.GetFullPath(storageRoot));
                if (string.IsNullOrWhiteSpace(root))
                    return Evaluate(null, totalRequestedBitrate);
                return Evaluate(new DriveInfo(root).AvailableFreeSpace, totalRequestedBitrate);
            }
            catch (Exception exception)
                when (exception is IOException or UnauthorizedAccessException or ArgumentException or NotSupportedException)
            {
                return Evaluate(null, totalRequestedBitrate);
            }
        }

        public static long EstimateVideoBytes(
            int bitRate,
            double durationSeconds = PlannedDurationSeconds)
        {
            if (bitRate <= 0 || !double.IsFinite(durationSeconds) || durationSeconds <= 0)
                return 0;

            // For 8,000,000 bits per second over 3,600 s: 1,000,000 bytes/s × 3,600 × 1.12 =
            // 4,032,000,000 bytes, and the 1 GiB reserve makes 5,105,741,824 required.
            var estimatedBytes = Math.Ceiling(
                bitRate / 8d * durationSeconds * ContainerOverheadPercent / 100d);
            // Results too large for a long saturate at long.MaxValue instead of overflowing the
            // cast.
            return double.IsFinite(estimatedBytes) && estimatedBytes < long.MaxValue
                ? (long)estimatedBytes
                : long.MaxValue;
        }

        /// <summary>
        /// Assumes right is non-negative, as the reserve is.
        /// </summary>
        private static long SaturatingAdd(long left, long right) =>
            left > long.MaxValue - right ? long.MaxValue : left + right;
    }

    public sealed class InsufficientRecordingStorageException(
        RecordingStorageDecision decision)
        : IOException(
            $"ValteVik needs at least {FormatBytes(decision.RequiredBytes)} free for a video recording. Available: {FormatBytes(decision.AvailableBytes ?? 0)}.")
    {
        public RecordingStorageDecision Decision { get; } = decision;

        /// <summary>
        /// Divides by 2^30 and keeps one decimal, so 5,105,741,824 bytes reads as "4.8 GB"; an
        /// unknown available size is shown as 0.0 GB.
        /// </summary>
        private static string FormatBytes(long bytes) =>
            $"{bytes / 1_073_741_824.0:0.0} GB";
    }
}
