using ValteVik.Contracts;
using ValteVik.Windows.Project;

namespace ValteVik.Tests.Project;

public class CaptureJobsTests
{
    static (BrowserCaptureDraft Draft, CaptureStep Edit, CaptureStep Submit) RecordedForm()
    {
        var draft = new BrowserCaptureDraft();
        draft.Start("Browser capture", DateTimeOffset.UtcNow);
        var now = DateTimeOffset.UtcNow;
        var edit = draft.RecordWebAction(draft.RecordingRevision,
            new BrowserPageAction(BrowserPageActionKind.Edit, "Email", "email", "signup"),
            "Type in Email", "", BrowserViewport.Laptop, "Browser", now)!;
        var submit = draft.RecordWebAction(draft.RecordingRevision,
            new BrowserPageAction(BrowserPageActionKind.Submit, "Sign up", "submit", "signup"),
            "Click Sign up", "", BrowserViewport.Laptop, "Browser", now)!;
        return (draft, edit, submit);
    }

    [Fact]
    public void BrowserRepairAppliesTheChosenStepsAndSavesAsBrowserCapture()
    {
        var (draft, edit, submit) = RecordedForm();

        // The window's Repair item: review the candidates, apply the ones left checked.
        var review = draft.ReviewRepairs("en", DateTimeOffset.UtcNow);
        Assert.Contains(review.Candidates, step => step.Id == edit.Id);
        Assert.True(draft.ApplyRepairs(review, new HashSet<Guid> { edit.Id }));

        var manifest = draft.PreparePublication("en", DateTimeOffset.UtcNow).Manifest;
        Assert.Equal(CapturePlatform.Browser, manifest.OriginPlatform);
        Assert.True(manifest.Steps.Single(step => step.Id == edit.Id).IsSkipped);
        Assert.False(manifest.Steps.Single(step => step.Id == submit.Id).IsSkipped);
    }

    [Fact]
    public void BrowserRepairReviewIsRefusedOnceRecordingResumed()
    {
        var (draft, edit, _) = RecordedForm();
        var review = draft.ReviewRepairs("en", DateTimeOffset.UtcNow);

        draft.Start("Browser capture", DateTimeOffset.UtcNow);
        draft.Pause();

        Assert.False(draft.ApplyRepairs(review, new HashSet<Guid> { edit.Id }));
        Assert.Equal(0, draft.RepairedCount);
    }
}
