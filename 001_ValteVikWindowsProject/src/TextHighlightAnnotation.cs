/*
 * Turns text line rectangles into text-highlight annotations, keeping only lines inside the
 * overlap of the selection and the image.
 */
using ValteVik.Contracts;

namespace ValteVik.Windows.Project;

public static class TextHighlightAnnotation
{
    public static IReadOnlyList<StepAnnotation> ForLines(
        IEnumerable<LogicalRect> lines, LogicalRect selection, LogicalRect image)
    {
        var result = new List<StepAnnotation>();
        LogicalRect area;
        if (!IsUsable(image) || !IsUsable(selection) || RecordingVideoViewport.Intersect(selection, image) is not { } intersection)
        {
            return result;
        }

        area = intersection;
        foreach (var line in lines)
        {
            // A line must overlap the area by at least half the smaller of its height and the
            // area's height. With a line height of 20 and an area height of 100, that is 10.
            if (!IsUsable(line) || RecordingVideoViewport.Intersect(line, area) is not { } part || part.Height < Math.Min(line.Height, area.Height) / 2)
            {
                continue;
            }

            // Overhang scales with line height, so a height of 20 gives 2.4 horizontally and 1.6
            // vertically. The box spans the line's full height and is clipped to the image, not
            // the selection.
            var horizontalOverhang = line.Height * 0.12;
            var verticalOverhang = line.Height * 0.08;
            if (RecordingVideoViewport.Intersect(
                new LogicalRect(part.X - horizontalOverhang, line.Y - verticalOverhang, part.Width + 2 * horizontalOverhang, line.Height + 2 * verticalOverhang),
                image) is not { } highlight)
            {
                continue;
            }

            result.Add(StepAnnotation.CreateDefault(AnnotationKind.TextHighlight, image, string.Empty) with
            {
                Start = new LogicalPoint(highlight.X, highlight.Y),
                End = new LogicalPoint(highlight.X + highlight.Width, highlight.Y + highlight.Height)
            });
        }

        return result;
    }

    private static bool IsUsable(LogicalRect rect) =>
        rect.Width > 0 && rect.Height > 0 &&
        double.IsFinite(rect.X) && double.IsFinite(rect.Y) &&
        double.IsFinite(rect.X + rect.Width) && double.IsFinite(rect.Y + rect.Height);
}
