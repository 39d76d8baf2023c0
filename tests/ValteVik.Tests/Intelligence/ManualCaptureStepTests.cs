using ValteVik.Contracts;
using ValteVik.Intelligence;
using static ValteVik.Tests.Intelligence.Sessions;

namespace ValteVik.Tests.Intelligence;

/// <summary>A screen the recorder captured on request (ManualCapture) is planned as the manual screen step.</summary>
public class ManualCaptureStepTests
{
    [Fact]
    public void RecordedManualCaptureGetsTheManualCaption()
    {
        var plan = new LocalDocumentPlanner().Plan(Manifest(Step(ActionKind.ManualCapture, "Capture", 0, "Name", "edit")));
        Assert.Equal("Keep this screen as an explanatory step.", plan.Session.Steps[0].Caption);
    }
}
