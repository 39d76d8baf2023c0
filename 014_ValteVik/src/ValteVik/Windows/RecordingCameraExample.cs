/*
 * Paints an animated mock-up of a screen recording with a camera feed onto a SkiaSharp canvas,
 * arranged by the camera layout. Draw turns elapsed time into a looping phase, scales a fixed
 * artboard to the target pixels, and combines Screen (an app window with an embedded Landscape),
 * Studio (a camera backdrop) and Robot (the presenter) to suit the layout. One SKPaint is shared
 * by every helper. Each helper sets the color it needs, and those that switch to stroke or a
 * shader put Style back to Fill and Shader back to null before returning. Every helper that moves
 * or clips the canvas wraps that work in SKAutoCanvasRestore, so its changes end when it returns.
 */
using SkiaSharp;
using ValteVik.Windows.Project;

namespace ValteVik.Windows;

internal static class RecordingCameraExample
{
    /// <summary>
    /// Artboard size in drawing units; every coordinate below is in this 16:9 space, and Draw
    /// scales x and y separately to the requested pixels, so a different pixel aspect stretches the
    /// picture.
    /// </summary>
    internal const int Width = 480;
    internal const int Height = 270;
    private static readonly SKRect Artboard = new(0, 0, Width, Height);
    private static readonly SKColor Navy = new(23, 33, 61);
    private static readonly SKColor Violet = new(110, 94, 217);
    private static readonly SKColor Mint = new(122, 245, 217);
    private static readonly SKColor Shell = new(212, 214, 247);
    private static readonly SKColor Steel = new(138, 138, 207);

    internal static void Draw(
        SKCanvas canvas,
        int pixelWidth,
        int pixelHeight,
        RecordingCameraLayout layout,
        double seconds
    )
    {
        // Loops every 3.6 seconds into the range 0..1; for example 5 s gives 1.4 / 3.6 ≈ 0.39.
        float phase = (float)(seconds % 3.6 / 3.6);
        using SKPaint paint = new() { IsAntialias = true };
        // Undoes the Scale below when Draw returns, so the caller's canvas matrix is left as it
        // was.
        using var restore = new SKAutoCanvasRestore(canvas);
        canvas.Clear(Navy);
        canvas.Scale(pixelWidth / (float)Width, pixelHeight / (float)Height);
        switch (layout)
        {
            case RecordingCameraLayout.Full:
                Studio(canvas, paint, Artboard, 0, phase);
                break;
            case RecordingCameraLayout.Side:
                // Screen takes the left half and studio the right, leaving a 4-unit strip (238 to
                // 242) where the Navy background shows between them.
                Screen(canvas, paint, new SKRect(0, 0, Width / 2f - 2, Height), phase);
                Studio(canvas, paint, new SKRect(Width / 2f + 2, 0, Width, Height), 0, phase);
                break;
            case RecordingCameraLayout.PictureInPicture:
            {
                Screen(canvas, paint, Artboard, phase);
                // The inset spans 350..466 × 173..255, leaving 14 units at the right and 15 at the
                // bottom; the same-sized rectangle 3 units lower is its shadow, so it is painted
                // before the studio.
                SKRect pip = SKRect.Create(350, 173, 116, 82);
                Rect(canvas, paint, 350, 176, 116, 82, Alpha(Navy, .35f), 10);
                Studio(canvas, paint, pip, 10, phase);
                // Border drawn last so it sits over the clipped studio; Style goes back to Fill
                // for later use of the shared paint.
                paint.Color = Alpha(SKColors.White, .75f);
                paint.Style = SKPaintStyle.Stroke;
                paint.StrokeWidth = 1.5f;
                canvas.DrawRoundRect(pip, 10, 10, paint);
                paint.Style = SKPaintStyle.Fill;
                break;
            }
            case RecordingCameraLayout.Off:
                Screen(canvas, paint, Artboard, phase);
                break;
            case RecordingCameraLayout.Cutout:
                Screen(canvas, paint, Artboard, phase);
                // The robot alone over the screen at 0.6 scale, with no studio backdrop behind it.
                Robot(canvas, paint, new SKPoint(411, 185), .6f, phase);
                break;
        }
    }

    /// <summary>
    /// Draws the desktop mock-up inside frame: a diagonal gradient backdrop, then a 480×270 window
    /// layout scaled evenly to frame's width and centred vertically. In the side layout frame is
    /// 238 wide, so scale ≈ 0.496, the layout is about 134 tall and starts near y = 68; the clip
    /// keeps any overhang inside frame.
    /// </summary>
    private static void Screen(SKCanvas canvas, SKPaint paint, SKRect frame, float phase)
    {
        using var restore = new SKAutoCanvasRestore(canvas);
        canvas.ClipRect(frame);
        using (
            var gradient = SKShader.CreateLinearGradient(
                new SKPoint(frame.Left, frame.Top),
                new SKPoint(frame.Right, frame.Bottom),
                [new SKColor(56, 92, 140), Navy],
                null,
                SKShaderTileMode.Clamp
            )
        )
        {
            // A white paint color keeps full opacity so the gradient shows unchanged; clearing the
            // shader lets later helpers draw solid colors.
            paint.Color = SKColors.White;
            paint.Shader = gradient;
            canvas.DrawRect(frame, paint);
            paint.Shader = null;
        }

        float scale = frame.Width / Width;
        canvas.Translate(frame.Left, frame.MidY - Height * scale / 2);
        canvas.Scale(scale);
        // Window shadow, the window's size but 5 units lower, then the window itself.
        Rect(canvas, paint, 25, 29, 430, 221, Alpha(Navy, .48f), 12);
        Rect(canvas, paint, 25, 24, 430, 221, new SKColor(237, 240, 252), 12);
        Rect(canvas, paint, 26, 58, 428, 1, Alpha(Navy, .15f), 2);
        // Three title-bar dots at x = 42, 55 and 68.
        for (int x = 42; x <= 68; x += 13)
            Oval(canvas, paint, x, 38, 7, 7, Alpha(Violet, .45f));
        Rect(canvas, paint, 186, 39, 108, 6, Alpha(Navy, .32f), 2);
        Rect(canvas, paint, 399, 34, 42, 16, Violet, 5);
        Rect(canvas, paint, 410, 41, 20, 2, Alpha(SKColors.White, .85f), 2);
        Rect(canvas, paint, 109, 59, 1, 185, Alpha(Navy, .12f), 2);

        // Eases 0 → 1 → 0 over one loop, 0 at phase 0 and 1 at phase 0.5; the sidebar highlight,
        // the cursor and the sun all follow it, so they move in step.
        float emphasis = 0.5f - 0.5f * MathF.Cos(phase * MathF.PI * 2);
        for (int row = 0; row < 3; row++)
        {
            int y = 76 + row * 42;
            // Row 0 is lit when emphasis is 0 and row 1 when it is 1, crossfading between; row 2
            // never lights. Background alpha therefore runs 0.10..0.39 and icon alpha 0.35..0.80.
            float contextual = row switch
            {
                1 => emphasis,
                0 => 1 - emphasis,
                _ => 0,
            };
            Rect(canvas, paint, 34, y, 67, 32, Alpha(Violet, .10f + contextual * .29f), 6);
            Rect(canvas, paint, 42, y + 6, 24, 20, Alpha(Violet, .35f + contextual * .45f), 4);
            Rect(canvas, paint, 73, y + 10, 19, 3, Alpha(Navy, .55f), 2);
            Rect(canvas, paint, 73, y + 18, 13, 3, Alpha(Navy, .30f), 2);
        }

        Rect(canvas, paint, 141, 74, 274, 152, SKColors.White, 8);
        Rect(canvas, paint, 161, 89, 93, 7, Alpha(Navy, .80f), 2);
        Rect(canvas, paint, 161, 103, 64, 4, Alpha(Navy, .32f), 2);
        Landscape(canvas, paint, emphasis);
        Rect(canvas, paint, 161, 201, 104, 4, Alpha(Navy, .41f), 2);
        Rect(canvas, paint, 161, 211, 77, 4, Alpha(Navy, .24f), 2);

        // The cursor glides from y = 94 to 137 as emphasis rises, close to the 42-unit spacing
        // between the first two rows, so it tracks whichever row is lit.
        float cursorY = 94 + emphasis * 43;
        using var cursor = Polygon(
            new SKPoint(93, cursorY),
            new SKPoint(108, cursorY + 14),
            new SKPoint(101, cursorY + 15),
            new SKPoint(97, cursorY + 22)
        );
        // Filled navy first, then the same path is outlined in white on top.
        paint.Color = Navy;
        canvas.DrawPath(cursor, paint);
        paint.Color = SKColors.White;
        paint.Style = SKPaintStyle.Stroke;
        paint.StrokeWidth = 1.5f;
        paint.StrokeJoin = SKStrokeJoin.Round;
        canvas.DrawPath(cursor, paint);
        paint.Style = SKPaintStyle.Fill;
    }

    /// <summary>
    /// Draws the card's picture in Screen's layout units; travel is the emphasis value 0..1 and
    /// slides the sun from x = 318 to 330.
    /// </summary>
    private static void Landscape(SKCanvas canvas, SKPaint paint, float travel)
    {
        using var restore = new SKAutoCanvasRestore(canvas);
        SKRect frame = SKRect.Create(161, 119, 231, 71);
        using var clip = new SKRoundRect(frame, 5, 5);
        // The hill polygons reach past the card (x 156..401, y up to 198); this rounded clip trims
        // them to it.
        canvas.ClipRoundRect(clip, antialias: true);
        using (
            var gradient = SKShader.CreateLinearGradient(
                new SKPoint(161, 119),
                new SKPoint(384, 184),
                [Mint, new SKColor(143, 173, 250)],
                null,
                SKShaderTileMode.Clamp
            )
        )
        {
            paint.Color = SKColors.White;
            paint.Shader = gradient;
            canvas.DrawRect(frame, paint);
            paint.Shader = null;
        }

        Oval(canvas, paint, 318 + travel * 12, 128, 25, 25, Alpha(SKColors.White, .84f));
        using var farHills = Polygon(
            new SKPoint(156, 188),
            new SKPoint(230, 133),
            new SKPoint(278, 188),
            new SKPoint(324, 153),
            new SKPoint(401, 190)
        );
        paint.Color = Alpha(Violet, .64f);
        canvas.DrawPath(farHills, paint);
        using var nearHills = Polygon(
            new SKPoint(156, 183),
            new SKPoint(222, 158),
            new SKPoint(264, 184),
            new SKPoint(301, 171),
            new SKPoint(398, 188),
            new SKPoint(398, 198),
            new SKPoint(156, 198)
        );
        paint.Color = Alpha(Navy, .76f);
        canvas.DrawPath(nearHills, paint);
    }

    /// <summary>
    /// Fills frame with the camera backdrop and the robot; radius rounds the clip, 0 giving square
    /// corners in the full and side layouts and 10 in the inset.
    /// </summary>
    private static void Studio(
        SKCanvas canvas,
        SKPaint paint,
        SKRect frame,
        float radius,
        float phase
    )
    {
        using var restore = new SKAutoCanvasRestore(canvas);
        using var clip = new SKRoundRect(frame, radius, radius);
        canvas.ClipRoundRect(clip, antialias: true);
        SKPoint center = new(frame.MidX, frame.MidY);
        using (
            var gradient = SKShader.CreateRadialGradient(
                new SKPoint(center.X, center.Y - frame.Height * .10f),
                frame.Height * 1.1f,
                [new SKColor(89, 71, 150), new SKColor(33, 41, 87), Navy],
                null,
                SKShaderTileMode.Clamp
            )
        )
        {
            paint.Color = SKColors.White;
            paint.Shader = gradient;
            canvas.DrawRect(frame, paint);
            paint.Shader = null;
        }

        // Fits a 220×235 design into frame: full screen gives min(2.18, 1.15) = 1.15, the inset
        // min(0.53, 0.35) ≈ 0.35. Rings, the corner dot and the robot all scale by it.
        float unit = MathF.Min(frame.Width / 220, frame.Height / 235);
        paint.Color = Alpha(SKColors.White, .13f);
        paint.Style = SKPaintStyle.Stroke;
        paint.StrokeWidth = 1;
        canvas.DrawCircle(center, 76 * unit, paint);
        canvas.DrawCircle(center, 105 * unit, paint);
        canvas.DrawCircle(center, 132 * unit, paint);
        paint.Style = SKPaintStyle.Fill;
        Oval(canvas, paint, frame.Left + 13 * unit, frame.Top + 13 * unit, 7 * unit, 7 * unit, Mint);
        // Around its origin the robot runs from y = -68 (antenna) to 117 (floor shadow), and the
        // origin is placed 34 units above the frame's centre.
        Robot(canvas, paint, new SKPoint(center.X, center.Y - 34 * unit), unit, phase);
    }

    /// <summary>
    /// Draws the presenter in its own units around center, scaled by scale. Shadow and body are
    /// drawn first and stay still; the Translate and Rotate after them move only the head drawn
    /// later.
    /// </summary>
    private static void Robot(
        SKCanvas canvas,
        SKPaint paint,
        SKPoint center,
        float scale,
        float phase
    )
    {
        using var restore = new SKAutoCanvasRestore(canvas);
        canvas.Translate(center);
        canvas.Scale(scale);
        // Swings -1..1 once per loop; it pulses the chest light's alpha between 0.73 and 0.99,
        // lifts the head up to 2.5 units, tilts it up to 3° and shifts the eyes by 3 units.
        float blink = MathF.Sin(phase * MathF.PI * 2);
        Oval(canvas, paint, -81, 99, 162, 18, Alpha(Navy, .32f));
        Rect(canvas, paint, -65, 49, 130, 56, Steel, 27);
        Metal(canvas, paint, SKRect.Create(-45, 41, 90, 70), 29);
        Rect(canvas, paint, -23, 64, 46, 25, Navy, 10);
        Rect(canvas, paint, -11, 73, 22, 6, Alpha(Mint, .86f + blink * .13f), 3);

        canvas.Translate(0, -2.5f * blink);
        canvas.RotateDegrees(3 * blink);
        Rect(canvas, paint, -3, -62, 6, 26, Shell, 3);
        Oval(canvas, paint, -7, -68, 14, 14, Mint);
        Rect(canvas, paint, -77, -12, 154, 39, Steel, 15);
        Metal(canvas, paint, SKRect.Create(-64, -40, 128, 87), 30);
        Rect(canvas, paint, -53, -28, 106, 62, Navy, 25);
        Rect(canvas, paint, -38, -22, 43, 3, Alpha(SKColors.White, .23f), 2);
        // Eye height is 19 most of the time and dips linearly to 3 within 0.038 of phase 0.65, a
        // blink of about 0.27 s. Example: phase 0.669 gives 19 - 16 × 0.5 = 11.
        float closedness = 19 - 16 * Math.Max(0, 1 - Math.Abs(phase - .65f) / .038f);
        // Subtracting half the height keeps each eye centred on y = 2 + 3 × blink as it closes.
        Rect(canvas, paint, -29, 2 + blink * 3 - closedness / 2, 16, closedness, Mint, 8);
        Rect(canvas, paint, 13, 2 + blink * 3 - closedness / 2, 16, closedness, Mint, 8);
        using var smile = new SKPath();
        smile.MoveTo(-7, 18);
        smile.QuadTo(0, 26, 7, 18);
        paint.Color = Mint;
        paint.StrokeWidth = 2.8f;
        paint.StrokeCap = SKStrokeCap.Round;
        paint.Style = SKPaintStyle.Stroke;
        canvas.DrawPath(smile, paint);
        paint.Style = SKPaintStyle.Fill;
    }

    /// <summary>
    /// Fills a rounded rectangle with a diagonal white, Shell, Steel gradient; the white paint
    /// color keeps the shader fully opaque, and the shader is cleared afterwards.
    /// </summary>
    private static void Metal(SKCanvas canvas, SKPaint paint, SKRect frame, float radius)
    {
        using var gradient = SKShader.CreateLinearGradient(
            new SKPoint(frame.Left, frame.Top),
            new SKPoint(frame.Right, frame.Bottom),
            [SKColors.White, Shell, Steel],
            null,
            SKShaderTileMode.Clamp
        );
        paint.Color = SKColors.White;
        paint.Shader = gradient;
        canvas.DrawRoundRect(frame, radius, radius, paint);
        paint.Shader = null;
    }

    /// <summary>
    /// Every block in the scene goes through here as a rounded rectangle; the default 2-unit radius
    /// softens the thin bars.
    /// </summary>
    private static void Rect(
        SKCanvas canvas,
        SKPaint paint,
        float x,
        float y,
        float width,
        float height,
        SKColor color,
        float radius = 2
    )
    {
        paint.Color = color;
        canvas.DrawRoundRect(SKRect.Create(x, y, width, height), radius, radius, paint);
    }

    private static void Oval(
        SKCanvas canvas,
        SKPaint paint,
        float x,
        float y,
        float width,
        float height,
        SKColor color
    )
    {
        paint.Color = color;
        canvas.DrawOval(SKRect.Create(x, y, width, height), paint);
    }

    /// <summary>
    /// Returns a closed path through the points; the caller owns it and disposes it with using.
    /// </summary>
    private static SKPath Polygon(params SKPoint[] points)
    {
        var path = new SKPath();
        path.AddPoly(points, true);
        return path;
    }

    /// <summary>
    /// Maps opacity 0..1 to a byte alpha with rounding: 0.35 gives 89.25, which becomes 89.
    /// </summary>
    private static SKColor Alpha(SKColor color, float opacity) =>
        color.WithAlpha((byte)MathF.Round(255 * opacity));
}
