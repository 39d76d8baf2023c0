using ValteVik.Contracts;

namespace ValteVik.Tests.Contracts;

public class StepAnnotationTests
{
    private static readonly LogicalRect Image = new(0, 0, 1000, 800);

    [Fact]
    public void DefaultMarksAreValidAndInsideTheImage()
    {
        // The default mark of every kind must pass Validated, with Start.X within 1000 and End.Y
        // within 800.
        foreach (var kind in Enum.GetValues<AnnotationKind>())
        {
            var mark = StepAnnotation.CreateDefault(kind, Image, "Label").Validated();
            Assert.InRange(mark.Start.X, 0, 1000);
            Assert.InRange(mark.End.Y, 0, 800);
        }
    }

    public static TheoryData<StepAnnotation> Invalid()
    {
        var mark = StepAnnotation.CreateDefault(AnnotationKind.Rectangle, Image, "");
        // Each entry breaks one rule: a non-finite coordinate, zero line width, opacity above 1, a
        // negative font size, a color wider than 24 bits, an undefined kind, or blank text on a
        // text mark.
        return new()
        {
            mark with { Start = new LogicalPoint(double.NaN, 1) },
            mark with { End = new LogicalPoint(1, double.PositiveInfinity) },
            mark with { LineWidth = 0 },
            mark with { Opacity = 1.5 },
            mark with { FontSize = -1 },
            mark with { ColorHex = 0x1_000000 },
            mark with { Kind = (AnnotationKind)999 },
            StepAnnotation.CreateDefault(AnnotationKind.Text, Image, "  "),
        };
    }

    [Theory, MemberData(nameof(Invalid))]
    public void ValidatedRefusesInvalidMarks(StepAnnotation mark) =>
        Assert.Throws<InvalidDataException>(() => mark.Validated());
}
