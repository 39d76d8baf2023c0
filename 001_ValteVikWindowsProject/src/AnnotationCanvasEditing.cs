using ValteVik.Intelligence;
using ValteVik.Contracts;

namespace ValteVik.Windows.Project;

/// <summary>
/// Geometry for screenshot annotations. Source coordinates are image pixels, and view coordinates
/// are the letterboxed on-screen area.
/// </summary>
public static class AnnotationCanvasEditing
{
    /// <summary>
    /// Measured in view units. InlineEditorBounds also uses it as the gap above the anchor.
    /// </summary>
    public const double DefaultHandleRadius = 10;
    public const double DefaultHitPadding = 8;

    public static LogicalPoint SourceToView(
        LogicalPoint source,
        LogicalRect visibleSourceBounds,
        double viewWidth,
        double viewHeight)
    {
        var transform = Transform(visibleSourceBounds, viewWidth, viewHeight);
        return new LogicalPoint(
            transform.Left + (source.X - visibleSourceBounds.X) * transform.Scale,
            transform.Top + (source.Y - visibleSourceBounds.Y) * transform.Scale);
    }

    public static LogicalRect SourceRectToView(
        LogicalRect frame,
        LogicalRect projection,
        double viewWidth,
        double viewHeight)
    {
        var topLeft = SourceToView(
            new LogicalPoint(frame.X, frame.Y),
            projection,
            viewWidth,
            viewHeight);
        var bottomRight = SourceToView(
            new LogicalPoint(frame.X + frame.Width, frame.Y + frame.Height),
            projection,
            viewWidth,
            viewHeight);
        return new LogicalRect(
            topLeft.X,
            topLeft.Y,
            bottomRight.X - topLeft.X,
            bottomRight.Y - topLeft.Y);
    }

    public static LogicalPoint ViewToSource(
        LogicalPoint view,
        LogicalRect visibleSourceBounds,
        double viewWidth,
        double viewHeight)
    {
        var transform = Transform(visibleSourceBounds, viewWidth, viewHeight);
        // Points in the letterbox margins or beyond the image snap to the nearest edge of the
        // visible bounds. Outside those bounds this is not the inverse of SourceToView.
        return Clamp(new LogicalPoint(
            visibleSourceBounds.X + (view.X - transform.Left) / transform.Scale,
            visibleSourceBounds.Y + (view.Y - transform.Top) / transform.Scale), visibleSourceBounds);
    }

    public static LogicalRect InlineEditorBounds(
        LogicalPoint anchor,
        LogicalRect visibleArea,
        double topInset = 36)
    {
        // The margin is 12, shrinking to a quarter of the shorter side for tiny areas, so two
        // margins never exceed half the area.
        var margin = Math.Min(12, Math.Min(visibleArea.Width, visibleArea.Height) / 4);
        var width = Math.Min(420, Math.Max(1, visibleArea.Width - 2 * margin));
        var height = Math.Min(116, Math.Max(1, visibleArea.Height - 2 * margin));
        // maximumX and maximumY are slack relative to the margin edge, not absolute coordinates.
        var maximumX = Math.Max(0, visibleArea.Width - 2 * margin - width);
        var maximumY = Math.Max(0, visibleArea.Height - 2 * margin - height);
        // The editor starts at least topInset below the area's top, but never lower than the
        // lowest position that still fits.
        var minimumY = visibleArea.Y + Math.Min(maximumY + margin, Math.Max(margin, topInset));
        var maximumYOnScreen = Math.Max(minimumY, visibleArea.Y + margin + maximumY);
        // The editor opens 28 below the anchor. If that would overflow, it flips above the anchor
        // by its height plus a handle radius. For example, in a 1000x600 area, margin is 12,
        // height is 116 and the Y range is 36..472. An anchor at y 500 gives 528, which overflows,
        // so the editor goes to 374.
        var belowY = anchor.Y + 28;
        return new LogicalRect(
            Math.Clamp(anchor.X, visibleArea.X + margin, visibleArea.X + margin + maximumX),
            Math.Clamp(
                belowY <= maximumYOnScreen ? belowY : anchor.Y - height - DefaultHandleRadius,
                minimumY,
                maximumYOnScreen),
            width,
            height);
    }

    public static LogicalRect? RectangularRegion(LogicalPoint start, LogicalPoint end)
    {
        var width = Math.Abs(end.X - start.X);
        var height = Math.Abs(end.Y - start.Y);
        // Both sides must be at least 6, and the result is always normalized to a top-left origin.
        return width >= 6 && height >= 6
            ? new LogicalRect(
                Math.Min(start.X, end.X),
                Math.Min(start.Y, end.Y),
                width,
                height)
            : null;
    }

    public static bool IsPointPlacement(AnnotationKind kind) =>
        kind is AnnotationKind.Text or AnnotationKind.Number or AnnotationKind.MousePointer;

    public static StepAnnotation? CreateFromGesture(
        AnnotationKind kind,
        LogicalPoint start,
        LogicalPoint end,
        LogicalRect sourceBounds,
        LogicalRect visibleBounds,
        string text = "")
    {
        // Only the rectangles are checked here. The 1, 1 view size just satisfies the view-size
        // check.
        ValidateBounds(sourceBounds, 1, 1);
        ValidateBounds(visibleBounds, 1, 1);
        // The gesture must start inside the visible bounds.
        if (!FinitePoint(start) || !FinitePoint(end) ||
            start != Clamp(start, visibleBounds))
            return null;
        bool isPointPlacement = IsPointPlacement(kind);
        end = isPointPlacement ? start : Clamp(end, visibleBounds);
        // Arrows and lines may be axis-aligned, but box kinds need extent on both axes as well as
        // a drag of at least 6.
        if (!isPointPlacement &&
            (Distance(start, end) < 6 ||
             ((kind is not (AnnotationKind.Arrow or AnnotationKind.Line) &&
               (start.X == end.X || start.Y == end.Y)))))
            return null;
        if (kind == AnnotationKind.Text && string.IsNullOrWhiteSpace(text))
            return null;
        // Normalize a region before publishing handle geometry so the
        // editor cannot expose handles for a rejected initial drag.
        if (kind == AnnotationKind.Region)
        {
            if (RectangularRegion(start, end) is not { } drawnRegion)
                return null;
            start = new LogicalPoint(drawnRegion.X, drawnRegion.Y);
            end = new LogicalPoint(drawnRegion.X + drawnRegion.Width, drawnRegion.Y + drawnRegion.Height);
        }
        var draft = StepAnnotation.CreateDefault(kind, sourceBounds, text);
        var result = draft with
        {
            Start = start,
            End = end,
            LineWidth = 6,
            FontSize = kind == AnnotationKind.Text
                ? CanvasTextStyle.DefaultSize(sourceBounds.Width)
                : kind == AnnotationKind.MousePointer
                    ? draft.FontSize
                    : Math.Clamp(sourceBounds.Width * 0.022, 18, 4096)
        };
        return result.Validated();
    }

    public static IReadOnlyList<(AnnotationCanvasOperation Operation, LogicalPoint Point)> ReplyResizeHandles(StepAnnotation mark)
    {
        if (mark.Kind is AnnotationKind.Text or AnnotationKind.Number)
            return Array.Empty<(AnnotationCanvasOperation, LogicalPoint)>();
        if (mark.Kind == AnnotationKind.MousePointer)
            return new[] { (AnnotationCanvasOperation.ResizePointer, MousePointerAnnotation.SizeHandle(mark)) };
        if (mark.Kind is AnnotationKind.Arrow or AnnotationKind.Line)
            // Linear marks expose only their two endpoints, so a press on
            // their straight body remains reserved for object movement.
            return new[] { (AnnotationCanvasOperation.ResizeStart, mark.Start),
                (AnnotationCanvasOperation.ResizeEnd, mark.End) };
        var left = Math.Min(mark.Start.X, mark.End.X);
        var right = Math.Max(mark.Start.X, mark.End.X);
        var top = Math.Min(mark.Start.Y, mark.End.Y);
        var bottom = Math.Max(mark.Start.Y, mark.End.Y);
        var centerX = left + (right - left) / 2;
        var centerY = top + (bottom - top) / 2;
        // Keep this order in step with the enum, because ResizeReplyRectangle finds the pressed
        // handle by its offset from ResizeTopLeft.
        return new[]
        {
            (AnnotationCanvasOperation.ResizeTopLeft, new LogicalPoint(left, top)),
            (AnnotationCanvasOperation.ResizeTop, new LogicalPoint(centerX, top)),
            (AnnotationCanvasOperation.ResizeTopRight, new LogicalPoint(right, top)),
            (AnnotationCanvasOperation.ResizeRight, new LogicalPoint(right, centerY)),
            (AnnotationCanvasOperation.ResizeBottomRight, new LogicalPoint(right, bottom)),
            (AnnotationCanvasOperation.ResizeBottom, new LogicalPoint(centerX, bottom)),
            (AnnotationCanvasOperation.ResizeBottomLeft, new LogicalPoint(left, bottom)),
            (AnnotationCanvasOperation.ResizeLeft, new LogicalPoint(left, centerY))
        };
    }

    public static AnnotationCanvasOperation HitTestReplyHandle(
        StepAnnotation mark,
        LogicalPoint point,
        LogicalRect projection,
        double width,
        double height)
    {
        var best = AnnotationCanvasOperation.None;
        var threshold = DefaultHandleRadius + 1;
        // The threshold shrinks to each hit distance, so the nearest handle wins and ties keep the
        // earlier one. The distances are in view units.
        foreach (var handle in ReplyResizeHandles(mark))
        {
            var distance = Distance(point, SourceToView(handle.Point, projection, width, height));
            if (distance < threshold)
            {
                best = handle.Operation;
                threshold = distance;
            }
        }
        return best;
    }

    public static bool ContainsVisiblePoint(
        LogicalPoint point,
        LogicalRect projection,
        LogicalRect visibleBounds,
        double viewWidth,
        double viewHeight)
    {
        var topLeft = SourceToView(
            new LogicalPoint(visibleBounds.X, visibleBounds.Y),
            projection,
            viewWidth,
            viewHeight);
        var bottomRight = SourceToView(
            new LogicalPoint(visibleBounds.X + visibleBounds.Width, visibleBounds.Y + visibleBounds.Height),
            projection,
            viewWidth,
            viewHeight);
        // Both edges are inclusive.
        return point.X >= topLeft.X && point.X <= bottomRight.X &&
            point.Y >= topLeft.Y && point.Y <= bottomRight.Y;
    }

    public static AnnotationCanvasOperation HitTest(
        StepAnnotation annotation,
        LogicalPoint viewPoint,
        LogicalRect visibleSourceBounds,
        double viewWidth,
        double viewHeight,
        double handleRadius = DefaultHandleRadius,
        double hitPadding = DefaultHitPadding)
    {
        ArgumentNullException.ThrowIfNull(annotation);
        // Non-finite input or a negative radius or padding throws, rather than reporting no hit.
        if (!FinitePoint(viewPoint) || !double.IsFinite(handleRadius) || handleRadius < 0 ||
            !double.IsFinite(hitPadding) || hitPadding < 0)
            throw new ArgumentOutOfRangeException(nameof(viewPoint));
        if (annotation.Kind == AnnotationKind.MousePointer)
        {
            // The size handle belongs to resize; the rest of the pointer's
            // bounds remains available to press-and-drag the object.
            var sizeHandle = SourceToView(MousePointerAnnotation.SizeHandle(annotation),
                visibleSourceBounds, viewWidth, viewHeight);
            // The size handle is tested before the body, so a press on it resizes instead of
            // moving.
            if (Distance(viewPoint, sizeHandle) <= handleRadius) return AnnotationCanvasOperation.ResizePointer;
            var bounds = MousePointerAnnotation.Bounds(annotation);
            var sourceTopLeft = SourceToView(new LogicalPoint(bounds.X, bounds.Y),
                visibleSourceBounds, viewWidth, viewHeight);
            var sourceBottomRight = SourceToView(
                new LogicalPoint(bounds.X + bounds.Width, bounds.Y + bounds.Height),
                visibleSourceBounds, viewWidth, viewHeight);
            return Contains(viewPoint, sourceTopLeft, sourceBottomRight, hitPadding)
                ? AnnotationCanvasOperation.Move : AnnotationCanvasOperation.None;
        }
        var a = SourceToView(annotation.Start, visibleSourceBounds, viewWidth, viewHeight);
        var b = SourceToView(annotation.End, visibleSourceBounds, viewWidth, viewHeight);
        var startDistance = Distance(viewPoint, a);
        var endDistance = Distance(viewPoint, b);
        // Equidistant handles prefer the start.
        if (startDistance <= handleRadius) return AnnotationCanvasOperation.ResizeStart;
        if (endDistance <= handleRadius) return AnnotationCanvasOperation.ResizeEnd;
        // A line's body is hit within half its stroke width plus the padding.
        if (annotation.Kind == AnnotationKind.Line)
        {
            // The scale is uniform, so mapping a horizontal half-stroke offset converts the stroke
            // width into view units for any line direction.
            var strokeEdge = SourceToView(
                new LogicalPoint(annotation.Start.X + annotation.LineWidth / 2, annotation.Start.Y),
                visibleSourceBounds, viewWidth, viewHeight);
            var tolerance = hitPadding + Distance(a, strokeEdge);
            return DistanceToSegment(viewPoint, a, b) <= tolerance
                ? AnnotationCanvasOperation.Move : AnnotationCanvasOperation.None;
        }
        // Arrows and rectangular kinds are hit anywhere inside the padded box spanned by their
        // endpoints.
        return Contains(viewPoint, a, b, hitPadding) ? AnnotationCanvasOperation.Move : AnnotationCanvasOperation.None;
    }

    private static bool Contains(LogicalPoint point, LogicalPoint a, LogicalPoint b, double padding) =>
        point.X >= Math.Min(a.X, b.X) - padding && point.X <= Math.Max(a.X, b.X) + padding &&
        point.Y >= Math.Min(a.Y, b.Y) - padding && point.Y <= Math.Max(a.Y, b.Y) + padding;

    private static double DistanceToSegment(LogicalPoint point, LogicalPoint start, LogicalPoint end)
    {
        var deltaX = end.X - start.X;
        var deltaY = end.Y - start.Y;
        var lengthSquared = deltaX * deltaX + deltaY * deltaY;
        // A zero-length segment falls back to the distance from its start point.
        if (lengthSquared <= 0) return Distance(point, start);
        // The projection is clamped to 0..1, so points past either end measure to the nearest
        // endpoint.
        var projection = Math.Clamp(((point.X - start.X) * deltaX + (point.Y - start.Y) * deltaY) / lengthSquared, 0, 1);
        return Distance(point, new LogicalPoint(start.X + projection * deltaX, start.Y + projection * deltaY));
    }

    public static StepAnnotation Apply(
        StepAnnotation annotation,
        AnnotationCanvasOperation operation,
        LogicalPoint sourceOrigin,
        LogicalPoint sourceCurrent,
        LogicalRect visibleSourceBounds,
        double? sourceWidth = null)
    {
        ArgumentNullException.ThrowIfNull(annotation);
        ValidateBounds(visibleSourceBounds, 1, 1);
        if (!FinitePoint(sourceOrigin) || !FinitePoint(sourceCurrent)) throw new ArgumentOutOfRangeException(nameof(sourceCurrent));
        // Only the current point is clamped. The origin is used as given, so move and resize
        // deltas are measured from where the press began.
        var current = Clamp(sourceCurrent, visibleSourceBounds);
        var moved = operation switch
        {
            AnnotationCanvasOperation.ResizePointer when annotation.Kind == AnnotationKind.MousePointer =>
                // The start remains the arrow tip; dragging the handle changes
                // only the pointer's size.
                annotation with
                {
                    FontSize = MousePointerAnnotation.Resize(
                        annotation, sourceOrigin, current, sourceWidth ?? visibleSourceBounds.Width)
                },
            AnnotationCanvasOperation.ResizeStart when annotation.Kind is AnnotationKind.Number or AnnotationKind.Text =>
                // Numbers and text are point-placed, so either handle moves the whole marker.
                annotation with { Start = current, End = current },
            AnnotationCanvasOperation.ResizeEnd when annotation.Kind is AnnotationKind.Number or AnnotationKind.Text =>
                annotation with { Start = current, End = current },
            AnnotationCanvasOperation.ResizeStart => annotation with { Start = current },
            AnnotationCanvasOperation.ResizeEnd => annotation with { End = current },
            AnnotationCanvasOperation.ResizeTopLeft or AnnotationCanvasOperation.ResizeTop or
                AnnotationCanvasOperation.ResizeTopRight or AnnotationCanvasOperation.ResizeRight or
                AnnotationCanvasOperation.ResizeBottomRight or AnnotationCanvasOperation.ResizeBottom or
                AnnotationCanvasOperation.ResizeBottomLeft or AnnotationCanvasOperation.ResizeLeft =>
                ResizeReplyRectangle(annotation, operation, sourceOrigin, current, visibleSourceBounds),
            AnnotationCanvasOperation.Move => Move(annotation, current.X - sourceOrigin.X, current.Y - sourceOrigin.Y, visibleSourceBounds),
            _ => annotation
        };
        // A Region whose endpoint drag would leave it under 6 on either side keeps its previous
        // geometry.
        return annotation.Kind == AnnotationKind.Region &&
            operation is AnnotationCanvasOperation.ResizeStart or AnnotationCanvasOperation.ResizeEnd &&
            RectangularRegion(moved.Start, moved.End) is null
                ? annotation
                : moved;
    }

    private static StepAnnotation ResizeReplyRectangle(
        StepAnnotation mark,
        AnnotationCanvasOperation operation,
        LogicalPoint origin,
        LogicalPoint current,
        LogicalRect visibleBounds)
    {
        var handles = ReplyResizeHandles(mark);
        // Only the eight-handle kinds reach the indexing below. Text, Number, pointer and linear
        // marks return unchanged here.
        if (origin == current || handles.Count != 8) return mark;
        // The whole pointer offset moves the pressed handle, so mid-edge
        // captures keep their edge instead of jumping onto the pointer.
        var grabbed = handles[(int)operation - (int)AnnotationCanvasOperation.ResizeTopLeft].Point;
        var requested = Clamp(new LogicalPoint(
            grabbed.X + current.X - origin.X,
            grabbed.Y + current.Y - origin.Y), visibleBounds);
        var left = Math.Min(mark.Start.X, mark.End.X);
        var right = Math.Max(mark.Start.X, mark.End.X);
        var top = Math.Min(mark.Start.Y, mark.End.Y);
        var bottom = Math.Max(mark.Start.Y, mark.End.Y);
        // A dragged edge may cross the opposite edge. The result is then kept with Start to the
        // right of or below End, and only Region is size-checked.
        if (operation is AnnotationCanvasOperation.ResizeTopLeft or AnnotationCanvasOperation.ResizeLeft or
            AnnotationCanvasOperation.ResizeBottomLeft) left = requested.X;
        if (operation is AnnotationCanvasOperation.ResizeTopRight or AnnotationCanvasOperation.ResizeRight or
            AnnotationCanvasOperation.ResizeBottomRight) right = requested.X;
        if (operation is AnnotationCanvasOperation.ResizeTopLeft or AnnotationCanvasOperation.ResizeTop or
            AnnotationCanvasOperation.ResizeTopRight) top = requested.Y;
        if (operation is AnnotationCanvasOperation.ResizeBottomLeft or AnnotationCanvasOperation.ResizeBottom or
            AnnotationCanvasOperation.ResizeBottomRight) bottom = requested.Y;
        var topLeft = new LogicalPoint(left, top);
        var bottomRight = new LogicalPoint(right, bottom);
        return mark.Kind == AnnotationKind.Region && RectangularRegion(topLeft, bottomRight) is null
            ? mark : mark with { Start = topLeft, End = bottomRight };
    }

    private static StepAnnotation Move(StepAnnotation annotation, double requestedX, double requestedY, LogicalRect bounds)
    {
        var left = Math.Min(annotation.Start.X, annotation.End.X);
        var right = Math.Max(annotation.Start.X, annotation.End.X);
        var top = Math.Min(annotation.Start.Y, annotation.End.Y);
        var bottom = Math.Max(annotation.Start.Y, annotation.End.Y);
        // Each axis delta is clamped so the whole bounding box stays inside the bounds. For
        // example, with bounds 0..100, left 10 and right 50, a request of -30 becomes -10. If the
        // mark is wider than the bounds, that axis does not move.
        var deltaX = ClampDelta(requestedX, bounds.X - left, bounds.X + bounds.Width - right);
        var deltaY = ClampDelta(requestedY, bounds.Y - top, bounds.Y + bounds.Height - bottom);
        return annotation with
        {
            Start = new LogicalPoint(annotation.Start.X + deltaX, annotation.Start.Y + deltaY),
            End = new LogicalPoint(annotation.End.X + deltaX, annotation.End.Y + deltaY)
        };
    }

    /// <summary>
    /// An inverted range means the mark does not fit on that axis, so it stays put.
    /// </summary>
    private static double ClampDelta(double requested, double minimum, double maximum) =>
        minimum <= maximum ? Math.Clamp(requested, minimum, maximum) : 0;

    /// <summary>
    /// Edges are inclusive, so X + Width itself is a valid clamped coordinate.
    /// </summary>
    private static LogicalPoint Clamp(LogicalPoint point, LogicalRect bounds) => new(
        Math.Clamp(point.X, bounds.X, bounds.X + bounds.Width),
        Math.Clamp(point.Y, bounds.Y, bounds.Y + bounds.Height));

    /// <summary>
    /// Fits the bounds into the view with one uniform scale and centres the leftover space. For
    /// example, bounds of 200x100 in a 400x400 view give scale 2, left 0 and top 100.
    /// </summary>
    private static (double Scale, double Left, double Top) Transform(LogicalRect bounds, double viewWidth, double viewHeight)
    {
        ValidateBounds(bounds, viewWidth, viewHeight);
        var scale = Math.Min(viewWidth / bounds.Width, viewHeight / bounds.Height);
        return (scale, (viewWidth - bounds.Width * scale) / 2, (viewHeight - bounds.Height * scale) / 2);
    }

    /// <summary>
    /// Every failure throws with the bounds parameter name, even when only the view size is
    /// invalid.
    /// </summary>
    private static void ValidateBounds(LogicalRect bounds, double viewWidth, double viewHeight)
    {
        if (!double.IsFinite(bounds.X) || !double.IsFinite(bounds.Y) ||
            !double.IsFinite(bounds.Width) || bounds.Width <= 0 ||
            !double.IsFinite(bounds.Height) || bounds.Height <= 0 ||
            !double.IsFinite(viewWidth) || viewWidth <= 0 ||
            !double.IsFinite(viewHeight) || viewHeight <= 0)
            throw new ArgumentOutOfRangeException(nameof(bounds));
    }

    private static bool FinitePoint(LogicalPoint point) => double.IsFinite(point.X) && double.IsFinite(point.Y);

    private static double Distance(LogicalPoint left, LogicalPoint right) =>
        Math.Sqrt(Math.Pow(left.X - right.X, 2) + Math.Pow(left.Y - right.Y, 2));
}
