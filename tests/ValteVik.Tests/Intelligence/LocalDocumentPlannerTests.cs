using ValteVik.Contracts;
using ValteVik.Intelligence;
using static ValteVik.Tests.Intelligence.Sessions;

namespace ValteVik.Tests.Intelligence;

public class LocalDocumentPlannerTests
{
    [Fact]
    public void Plan_hides_navigation_and_repeats_and_writes_captions_and_name()
    {
        var scroll = Step(ActionKind.Navigation, "Scroll", 0);
        var click = Step(ActionKind.Click, "Click File", 1, "File", "menuitem");
        var repeat = click with { Id = Guid.NewGuid(), CapturedAt = Start.AddSeconds(1.5) };
        var typing = Step(ActionKind.TextEntry, "Type name", 3, "Name", "edit");

        var plan = new LocalDocumentPlanner().Plan(Manifest(scroll, click, repeat, typing));

        Assert.Equal(
            [PlanningDecision.SkipNavigation, PlanningDecision.Keep, PlanningDecision.SkipDuplicate, PlanningDecision.Keep],
            plan.Results.Select(result => result.Decision));
        Assert.Equal([true, false, true, false], plan.Session.Steps.Select(step => step.IsSkipped));
        Assert.Equal("Follow the screenshot and Click File.", plan.Session.Steps[1].Caption);
        Assert.Equal("Enter the required content in “Name”.", plan.Session.Steps[3].Caption);
        Assert.Equal("Notepad · Untitled", plan.Session.Name);
        Assert.Equal(IntelligenceSource.Deterministic, plan.Session.NameIntelligenceSource);
    }

    [Fact]
    public void ClassifiedVisibleChangeBecomesTheCaption()
    {
        var click = Step(ActionKind.Click, "Click File", 1, "File", "menuitem");
        click = click with { OutcomeEvidence = OutcomeEvidenceClassifier.Classify(click, new VisualChangeObservation(new LogicalRect(0, 0, 40, 20), 0.1)) };

        var plan = new LocalDocumentPlanner().Plan(Manifest(click));

        Assert.Equal("A visible interface change followed the action.", plan.Session.Steps[0].Caption);
    }

    [Fact]
    public void LabelledCardNumberIsMaskedToItsLastDigits()
    {
        // The account label's value ends at the first space, but the card number goes on.
        var words = new[] { "Account:", "4111", "1111", "1111", "1111" }
            .Select((text, index) => new SensitiveOcrWord(text, new LogicalRect(10 + 50 * index, 10, 40, 20))).ToArray();
        var regions = SensitiveContentDetector.FindRegions(
            [new SensitiveOcrLine("Account: 4111 1111 1111 1111", words)], 400, 100);
        Assert.Contains(regions, region => region.X <= 60 && region.X + region.Width >= 250);
    }
}
