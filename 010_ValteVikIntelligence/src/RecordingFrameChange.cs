/*
 * Compares two downscaled frames pixel by pixel to measure how much of the image changed.
 * MeasureRatio returns only the fraction of changed pixels for any pair of equal-size buffers.
 * Observe works on fixed 160×90 frames, counts changed pixels per 10-pixel tile, and returns the
 * bounding box of the busy tiles scaled back to the source size. Both read four bytes per pixel
 * but compare only the first three.
 */
using System.Buffers;
using ValteVik.Contracts;

namespace ValteVik.Intelligence;

/// <summary>
/// ChangedRegion is null when no tile had enough changed pixels; the ratio is still reported in
/// that case.
/// </summary>
public readonly record struct VisualChangeObservation(
    LogicalRect? ChangedRegion, double ChangedPixelRatio);

public static class RecordingFrameChange
{
    public const int AnalysisWidth = 64;
    public const int AnalysisHeight = 36;
    public const int OutcomeWidth = 160;
    public const int OutcomeHeight = 90;

    /// <summary>
    /// The grid is 160/10 = 16 columns by 90/10 = 9 rows, so the tiles exactly cover the outcome
    /// frame.
    /// </summary>
    private const int TileSize = 10;
    private const int Columns = 16, Rows = 9;
    private const int Channels = 4;

    /// <summary>
    /// Buffers that differ in length, are empty or hold a partial pixel return 1, the same as a
    /// fully changed frame. A pixel counts as changed when its summed difference exceeds 36.
    /// </summary>
    public static double MeasureRatio(ReadOnlySpan<byte> before, ReadOnlySpan<byte> after)
    {
        if (before.Length != after.Length || before.IsEmpty || before.Length % Channels != 0)
            return 1;
        var changed = 0;
        for (var offset = 0; offset < before.Length; offset += Channels)
            if (ColorDistance(before, after, offset) > 36) changed++;
        return changed / (double)(before.Length / Channels);
    }

    public static VisualChangeObservation? Observe(ReadOnlySpan<byte> before,
        ReadOnlySpan<byte> after, int sourceWidth, int sourceHeight)
    {
        const int length = OutcomeWidth * OutcomeHeight * Channels;
        // Only buffers of exactly 160 × 90 × 4 = 57,600 bytes are accepted. The source size is
        // used only to scale the result.
        if (sourceWidth <= 0 || sourceHeight <= 0 || before.Length != length || after.Length != length)
            return null;

        Span<int> tileChanges = stackalloc int[Columns * Rows];
        tileChanges.Clear();
        var changed = 0;
        for (var y = 0; y < OutcomeHeight; y++)
        for (var x = 0; x < OutcomeWidth; x++)
        {
            var offset = (y * OutcomeWidth + x) * Channels;
            if (ColorDistance(before, after, offset) <= 48) continue;
            changed++;
            tileChanges[y / TileSize * Columns + x / TileSize]++;
        }
        // 14,400 is 160 × 90, the pixel count of the frame, so ratio is the changed fraction of
        // the whole frame.
        var ratio = changed / 14_400.0;

        var minColumn = Columns;
        var minRow = Rows;
        var maxColumn = -1;
        var maxRow = -1;
        for (var tile = 0; tile < tileChanges.Length; tile++)
        {
            // Tiles with fewer than 6 of their 100 pixels changed are skipped, so they cannot
            // widen the box.
            if (tileChanges[tile] < 6) continue;
            var column = tile % Columns;
            var row = tile / Columns;
            minColumn = Math.Min(minColumn, column);
            minRow = Math.Min(minRow, row);
            maxColumn = Math.Max(maxColumn, column);
            maxRow = Math.Max(maxRow, row);
        }
        if (maxColumn < 0) return new VisualChangeObservation(null, ratio);

        // The box grows by one tile on each side and is clipped to the grid. With busy tiles only
        // at column 3, row 2, this gives left 20, top 10, right 50 and bottom 40. A 1600×900
        // source then scales by 10 to the rectangle (200, 100, 300, 300).
        var left = Math.Max(0, minColumn - 1) * TileSize;
        var top = Math.Max(0, minRow - 1) * TileSize;
        var right = Math.Min(Columns, maxColumn + 2) * TileSize;
        var bottom = Math.Min(Rows, maxRow + 2) * TileSize;
        var scaleX = sourceWidth / (double)OutcomeWidth;
        var scaleY = sourceHeight / (double)OutcomeHeight;
        return new VisualChangeObservation(
            new LogicalRect(left * scaleX, top * scaleY, (right - left) * scaleX, (bottom - top) * scaleY),
            ratio);
    }

    private static int ColorDistance(ReadOnlySpan<byte> before, ReadOnlySpan<byte> after, int offset) =>
        Math.Abs(before[offset] - after[offset]) +
        Math.Abs(before[offset + 1] - after[offset + 1]) +
        Math.Abs(before[offset + 2] - after[offset + 2]);
}
