using System.Text.Json;
using ValteVik.Contracts;
using ValteVik.Tests.Intelligence;
using ValteVik.Windows.Project;

namespace ValteVik.Tests.Project;

public sealed class CaptureJobsTests : IDisposable
{
    private readonly string _root = Directory.CreateTempSubdirectory("valtevik-capture-").FullName;

    public void Dispose() => Directory.Delete(_root, true);

    [Fact]
    public async Task RecordingSavedWithoutPlayableVideoOpensWithItsSteps()
    {
        // What a stop writes when the recorder left no playable video: the finished manifest
        // still names recording.mp4, and the receipt has no fingerprint.
        var manifest = Sessions.Manifest(Sessions.Step(ActionKind.Click, "Click Save", 1, "Save")) with
        {
            RecordingFile = "recording.mp4", IsFinished = true
        };
        // The folder is named by the upper-case manifest id, under the Sessions root given to
        // ProjectLibrary.
        var directory = Directory.CreateDirectory(Path.Combine(_root, "Sessions", manifest.Id.ToString().ToUpperInvariant()));
        var path = Path.Combine(directory.FullName, "session.json");
        await File.WriteAllTextAsync(path, JsonSerializer.Serialize(manifest, ManifestJson.Options));

        var opened = await new ProjectLibrary(null, Path.Combine(_root, "Sessions"), null)
            .OpenSavedCaptureAsync(new SavedCaptureProject(path, manifest, null!));

        // recording.mp4 is named but never written, so no recording path is returned.
        Assert.Null(opened.RecordingPath);
        Assert.Single(opened.Manifest.Steps);
        var workspace = ProjectWorkspacePreference.AfterCapture(manifest, hasPlayableVideo: false);
        // Even without playable video, the capture must open in a workspace for its steps.
        Assert.NotNull(ProjectWorkspacePreference.PrepareSavedCapture(opened, workspace!.Value));
    }

    static (BrowserCaptureDraft Draft, CaptureStep Edit, CaptureStep Submit) RecordedForm()
    {
        var draft = new BrowserCaptureDraft();
        // RecordingRevision is read at each call, so each action belongs to the current recording
        // run.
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
        // Only the edit step is chosen, so the submit step must stay unskipped.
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

        // Starting again resumes recording. The earlier review is then stale, so ApplyRepairs
        // refuses it and repairs nothing.
        draft.Start("Browser capture", DateTimeOffset.UtcNow);
        draft.Pause();

        Assert.False(draft.ApplyRepairs(review, new HashSet<Guid> { edit.Id }));
        Assert.Equal(0, draft.RepairedCount);
    }
}
