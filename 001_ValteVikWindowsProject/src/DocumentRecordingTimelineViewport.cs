using System;
using System.Diagnostics.CodeAnalysis;

namespace ValteVik.Windows.Project;

/// <summary>Maps recording video positions to edited timeline tracks.</summary>
public readonly record struct DocumentRecordingTimelineViewport(double Duration, double Width) {
    /// <summary>Gets an inclusive horizontal inset in DIPs.</summary>
    public const double Inset = 7;

    /// <summary>Gets the usable track width in DIPs.</summary>
    public double TrackWidth => Math.Max(1, this.Width - (Inset * 2));

    /// <summary>Returns the x coordinate for a clamped recording position.</summary>
    public double XAt(TimeSpan position) => Inset + (this.Duration > 0
        ? Math.Clamp(position.TotalSeconds / this.Duration, 0, 1) * this.TrackWidth
        : 0);

    /// <summary>Returns a clamped recording position for a track x coordinate.</summary>
    public TimeSpan PositionAt(double x) => !(this.Duration > 0) || !double.IsFinite(x)
        ? TimeSpan.Zero
        : TimeSpan.FromSeconds(Math.Clamp((x - Inset) / this.TrackWidth, 0, 1) * this.Duration);

    /// <summary>Formats a playback position in minutes, or hours when needed.</summary>
    [SuppressMessage("Microsoft.Globalization", "CA1305:Specify IFormatProvider",
                     Justification = "Timeline labels are invariant between Mac and Windows.")]
    public static string TimeLabel(double time) {
        // Clamping before the int cast maps NaN and infinities to 0 and keeps the cast in range.
        // Halves round away from zero, so 59.5 shows as "01:00".
        int seconds = (int)Math.Round(double.IsFinite(time) ? Math.Clamp(time, 0, 100_000_000) : 0, MidpointRounding.AwayFromZero);
        // Below an hour this gives padded minutes and seconds, so 125 gives "02:05". From 3600 on,
        // an unpadded hour leads, so 3725 gives "1:02:05".
        return seconds < 3600
            ? FormattableString.Invariant($"{seconds / 60:00}:{seconds % 60:00}")
            : FormattableString.Invariant($"{seconds / 3600}:{seconds / 60 % 60:00}:{seconds % 60:00}");
    }
}
