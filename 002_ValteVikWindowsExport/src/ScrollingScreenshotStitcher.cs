/*
 * Builds one tall image from successive captures of a scrolling view by working out, for each new
 * frame, how far its content has moved relative to the previous frame, and keeping only the rows
 * not yet captured. Append compares a compact per-row signature of each frame with the last
 * frame's signature, then stores the newly revealed bottom rows as a separate strip. Stage wraps
 * Append so that the returned PendingFrame rolls the change back on Dispose unless Confirm was
 * called first. Preview and Result draw the stored strips top to bottom into a fresh bitmap.
 */
using SkiaSharp;
using System.Numerics;

namespace ValteVik.Windows.Export;

public enum ScrollingScreenshotUpdate { Appended, Revisited, Unchanged, NoOverlap, Full }

public sealed class ScrollingScreenshotStitcher : IDisposable
{
    /// <summary>
    /// Each strip holds only the rows that a frame added below the previous strips, so the strip
    /// heights always sum to Height.
    /// </summary>
    private readonly List<SKBitmap> _strips = new();
    /// <summary>
    /// The last accepted frame's signature and its top row in stitched coordinates; null until the
    /// first frame is accepted.
    /// </summary>
    private Viewport? _viewport;

    internal const int MinimumViewportHeight = 32;
    /// <summary>
    /// Together with MaximumPixels this caps the stitched height: a 2000-pixel-wide capture may
    /// reach min(16000, 24000000/2000) = 12000 rows.
    /// </summary>
    private const int MaximumHeight = 16_000;
    private const int MaximumPixels = 24_000_000;

    public int Width { get; private set; }
    public int Height { get; private set; }

    /// <summary>
    /// Captures the current state before appending so that Rollback can remove exactly the strips
    /// added after this point and restore the viewport and size.
    /// </summary>
    internal PendingFrame Stage(SKBitmap frame)
    {
        var viewport = _viewport;
        var strips = _strips.Count;
        var width = Width;
        var height = Height;
        void Rollback()
        {
            for (var index = _strips.Count - 1; index >= strips; index--)
            {
                _strips[index].Dispose();
                _strips.RemoveAt(index);
            }
            _viewport = viewport;
            Width = width;
            Height = height;
        }

        try { return new PendingFrame(Append(frame), Rollback); }
        catch { Rollback(); throw; }
    }

    public ScrollingScreenshotUpdate Append(SKBitmap frame)
    {
        if (frame.Width <= 2 || frame.Height < MinimumViewportHeight) return ScrollingScreenshotUpdate.NoOverlap;
        // Once the first frame is accepted, later frames must have the same width and height,
        // because signatures are compared row for row.
        if (_viewport is not null && (Width != frame.Width || _viewport.Signature.Rows.Length != frame.Height))
            return ScrollingScreenshotUpdate.NoOverlap;

        var frameLimit = Math.Min(MaximumHeight, MaximumPixels / frame.Width);
        if (frame.Height > frameLimit) return ScrollingScreenshotUpdate.Full;

        var signature = Signature.Read(frame);
        long newRows = 0;
        if (_viewport is { } previous)
        {
            if (previous.Signature.Rows.AsSpan().SequenceEqual(signature.Rows))
                return ScrollingScreenshotUpdate.Unchanged;
            // A positive offset means the content moved up, so the frame shows rows further down;
            // a negative offset means the view scrolled back.
            var offset = previous.Signature.OffsetTo(signature);
            if (offset is null) return ScrollingScreenshotUpdate.NoOverlap;
            if (offset == 0) return ScrollingScreenshotUpdate.Unchanged;
            newRows = previous.Top + offset.Value;
        }
        var viewport = new Viewport(signature, newRows);

        // Number of frame rows below the current stitched bottom. For example, a previous top of
        // 0, an offset of 100, a frame height of 600 and a Height of 600 give 100 new rows.
        var height = newRows + frame.Height - Height;
        // Fewer than 3 new rows, including a scroll back upward, only moves the viewport and adds
        // no strip.
        if (height < 3)
        {
            _viewport = viewport;
            return ScrollingScreenshotUpdate.Revisited;
        }

        if (Height + height > frameLimit) return ScrollingScreenshotUpdate.Full; // stitched image is full
        var chunkHeight = (int)height;
        var strip = new SKBitmap(frame.Width, chunkHeight, isOpaque: frame.AlphaType == SKAlphaType.Opaque);
        try
        {
            using var stripCanvas = new SKCanvas(strip);
            stripCanvas.Clear(SKColors.Transparent);
            // Copies the bottom chunkHeight rows of the frame, which are the rows not yet
            // stitched.
            stripCanvas.DrawBitmap(frame,
                new SKRect(0, frame.Height - chunkHeight, frame.Width, frame.Height),
                new SKRect(0, 0, frame.Width, chunkHeight));
            _strips.Add(strip);
        }
        catch { strip.Dispose(); throw; }
        _viewport = viewport;
        Width = frame.Width;
        Height += chunkHeight;
        return ScrollingScreenshotUpdate.Appended;
    }

    /// <summary>Draws every accepted strip top-to-bottom at preview scale.</summary>
    public SKBitmap? Preview()
    {
        if (Height == 0) return null;
        // Fits the preview within 320×1200 without enlarging it; a 1280×4800 result is scaled by
        // 0.25 to 320×1200.
        var scale = Math.Min(1, Math.Min(320d / Width, 1200d / Height));
        return Compose(scale, Height);
    }

    public SKBitmap? Result() => Result(Height);
    public SKBitmap? Result(int confirmedHeight)
    {
        // A confirmed height may cut off the latest rows but may not be larger than what has been
        // stitched.
        if (confirmedHeight <= 0 || confirmedHeight > Height) return null;
        return Compose(1, confirmedHeight);
    }

    private SKBitmap? Compose(double scale, int sourceHeight)
    {
        var width = Math.Max(1, Round(Width * scale));
        var height = Math.Max(1, Round(sourceHeight * scale));
        // The output is opaque only if every strip is opaque.
        var image = new SKBitmap(width, height, isOpaque: _strips.All(strip => strip.AlphaType == SKAlphaType.Opaque));
        try
        {
            using var canvas = new SKCanvas(image);
            using var paint = new SKPaint { FilterQuality = scale < 1 ? SKFilterQuality.High : SKFilterQuality.None };
            canvas.Clear(SKColors.Transparent);
            var bottom = 0;
            var drawn = 0;
            foreach (var strip in _strips)
            {
                bottom += strip.Height;
                // Each strip's edges come from the rounded cumulative bottom, so neighbouring
                // strips meet without gaps or overlap at any scale.
                var y = Round(bottom * scale);
                if (y > drawn)
                    canvas.DrawBitmap(strip, new SKRect(0, drawn, width, y), paint);
                drawn = y;
                // Stops after the strip that reaches sourceHeight; any part of it below the image
                // is clipped by the canvas.
                if (bottom >= sourceHeight) break;
            }
            return image;
        }
        catch { image.Dispose(); throw; }
    }

    private static int Round(double value) => (int)Math.Round(value, MidpointRounding.AwayFromZero);

    public void Dispose()
    {
        foreach (var strip in _strips) strip.Dispose();
        _strips.Clear();
        _viewport = null;
        Width = Height = 0;
    }

    internal sealed class PendingFrame : IDisposable
    {
        private Action? _rollback;

        public PendingFrame(ScrollingScreenshotUpdate update, Action rollback)
            => (_rollback, Update) = (rollback, update);

        internal ScrollingScreenshotUpdate Update { get; }

        internal void Confirm() => _rollback = null;

        /// <summary>
        /// The exchange lets the rollback run at most once, even if Dispose is called again.
        /// </summary>
        public void Dispose() => Interlocked.Exchange(ref _rollback, null)?.Invoke();
    }

    private sealed record Viewport(Signature Signature, long Top);

    private sealed record Signature(ulong[] Rows, bool[] Textured)
    {
        private const int Columns = 16;

        public static Signature Read(SKBitmap frame)
        {
            // Drops roughly 1/18 of the width on each side, then squeezes the remaining width into
            // 16 columns at full height, so each row becomes 16 averaged samples.
            var inset = Math.Max(1, frame.Width / 18);
            using var thumbnail = new SKBitmap(new SKImageInfo(Columns, frame.Height, SKColorType.Bgra8888, SKAlphaType.Opaque));
            using (var canvas = new SKCanvas(thumbnail))
            using (var paint = new SKPaint { FilterQuality = SKFilterQuality.Low })
            {
                canvas.Clear(SKColors.White);
                canvas.DrawBitmap(frame, new SKRect(inset, 0, frame.Width - inset, frame.Height), new SKRect(0, 0, Columns, frame.Height), paint);
            }

            var pixels = thumbnail.GetPixelSpan();
            var rows = new ulong[frame.Height];
            var textured = new bool[frame.Height];
            for (var y = 0; y < frame.Height; y++)
            {
                ulong row = 0;
                var high = 0;
                var low = 255;
                for (var column = 0; column < Columns; column++)
                {
                    var offset = y * thumbnail.RowBytes + column * 4;
                    // Luma from the B, G and R bytes with integer weights that add up to 256,
                    // rounded.
                    var luma = (54 * pixels[offset + 2] + 183 * pixels[offset + 1] + 19 * pixels[offset] + 128) >> 8;
                    high = Math.Max(high, luma);
                    low = Math.Min(low, luma);
                    // Keeps the top 4 bits of each column's luma and packs the 16 nibbles into one
                    // 64-bit value per row.
                    row = (row << 4) | (uint)(luma >> 4);
                }
                rows[y] = row;
                // A row counts as textured if its columns differ in brightness or if it differs
                // from the row above; uniform runs are skipped when matching.
                textured[y] = high - low >= 12 || (y > 0 && row != rows[y - 1]);
            }
            return new Signature(rows, textured);
        }

        public int? OffsetTo(Signature next)
        {
            var count = Rows.Length;
            // With 600 rows, edge = 12 rows is skipped at each end of the overlap, and limit = 600
            // − 150 = 450, so at least 150 rows must always overlap.
            var edge = Math.Min(12, count / 24);
            var limit = count - Math.Max(24, count / 4);
            if (limit < 3) return null;

            static double? Compare(Signature previous, Signature current, int offset, int edge)
            {
                var count = previous.Rows.Length - Math.Abs(offset) - 2 * edge;
                if (count < Columns) return null;
                var x = Math.Max(0, offset);
                var y = Math.Max(0, -offset);
                // Samples about 48 rows spread across the overlap, skipping rows that are plain in
                // both frames.
                var step = Math.Max(1, count / 48);
                var sampled = 0;
                var differentPixels = 0;
                for (var index = edge; index < edge + count; index += step)
                {
                    var previousRow = x + index;
                    var currentRow = y + index;
                    if (!previous.Textured[previousRow] && !current.Textured[currentRow]) continue;
                    sampled++;
                    differentPixels += BitOperations.PopCount(previous.Rows[previousRow] ^ current.Rows[currentRow]);
                }
                // Error is the share of the 64 signature bits that differ across the sampled rows;
                // fewer than 4 textured samples yields no verdict.
                return sampled >= 4 ? (double)differentPixels / (sampled * 64) : null;
            }

            var zero = Compare(this, next, 0, edge);
            var best = zero ?? 1;
            var matches = new List<(int Offset, double PixelError)>();
            (int Offset, double PixelError)? candidate = null;
            for (var offset = -limit; offset <= limit; offset++)
            {
                if (offset == 0) continue;
                var error = Compare(this, next, offset, edge);
                if (error is not { } value || value > 0.09) continue;
                var sample = (offset, value);
                matches.Add(sample);
                if (candidate is null || value < candidate.Value.PixelError) candidate = sample;
            }

            // Without any shifted match below 0.09, the frames are treated as unmoved only if the
            // unshifted comparison is very close.
            if (candidate is null) return best < 0.035 ? 0 : null;
            // Staying in place wins unless a shift is clearly better, by more than 0.012.
            if (best <= candidate.Value.PixelError + 0.012) return best < 0.09 ? 0 : null;

            // Repeated UI can match twice; preserve its ambiguity.
            return matches.Any(match => Math.Abs(match.Offset - candidate.Value.Offset) >= 8 && match.PixelError <= candidate.Value.PixelError + 0.006)
                ? null
                : candidate.Value.Offset;
        }
    }
}
