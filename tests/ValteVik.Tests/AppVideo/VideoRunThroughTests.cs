using System.Text.Json;
using ValteVik.Contracts;
using ValteVik.Intelligence;
using ValteVik.Tests.Integrations;
using ValteVik.Windows.Project;
using static ValteVik.Tests.Intelligence.Sessions;

namespace ValteVik.Tests.AppVideo;

public sealed class VideoRunThroughTests : IDisposable
{
    /// <summary>
    /// xUnit creates a new instance for each test, so every test gets its own temporary folder, and
    /// Dispose deletes it with everything written inside.
    /// </summary>
    private readonly string _root = Directory.CreateTempSubdirectory("valtevik-runthrough-").FullName;

    public void Dispose() => Directory.Delete(_root, true);

    [Fact]
    public async Task RecognizedCaptionsArePublishedAsReady()
    {
        // The recognizer reports success as Ready, the name the app checks before it shows them.
        var recording = Path.Combine(_root, "recording.mp4");
        // Only the path matters here because the recognizer delegate never reads the file, so 64
        // zero bytes serve as the recording.
        await File.WriteAllBytesAsync(recording, new byte[64]);
        // The cue text carries surrounding spaces, and the assertion below expects them trimmed in
        // the captions loaded back.
        var status = await RecordingCaptionGeneration.GenerateAsync(recording, (_, _, _) =>
            Task.FromResult(new RecordingSpeechResult(CaptionGenerationStatus.Ready, [new(0.5, 2, " Open the file ")])));
        Assert.Equal(CaptionGenerationStatus.Ready, status);
        Assert.Equal("Open the file", Assert.Single((await RecordingCaptions.LoadAsync(recording)).SourceCues()).Text);
    }

    [Fact]
    public void SplitOutsideEveryClipIsRefused() =>
        Assert.Null(RecordingVideoClips.Original(10).Split(0.05, 10, null, out _));

    [Fact]
    public async Task LivePlanningEndsCompletedOrFallback()
    {
        var click = Step(ActionKind.Click, "Click File", 0, "File", "menuitem");
        var content = JsonSerializer.Serialize(new
        {
            protocolVersion = 1, documentTitle = "Open a file",
            steps = new object[] { new { id = click.Id, title = "Open the File menu", keep = true } }
        });
        // The server handler reads this local on every request, so setting it to false later turns
        // the same server from answering 200 into failing with 500.
        var answers = true;
        using var server = new LocalServer(_ => answers
            ? new(200, new { choices = new[] { new { message = new { role = "assistant", content } } } })
            : new(500));
        var draft = Manifest(click) with { IsFinished = false };
        var configuration = new CloudIntelligenceConfiguration
        {
            Endpoint = new($"http://127.0.0.1:{server.Port}/v1"), ApiKey = "test-key", Model = "test-model"
        };
        using var planner = new LiveCloudDocumentPlanner(draft.Id, (_, _, _) => Task.FromResult(true),
            new CloudDocumentPlanner(null, null, new CloudDiagnostics(Path.Combine(_root, "cloud.json"))), TimeSpan.Zero);

        await planner.ScheduleAsync(draft, configuration, new IntelligencePreferences());
        Assert.Equal(LiveCloudPlanningState.Completed, planner.State);
        // The second run on the same draft must move the state to Fallback instead of keeping the
        // earlier Completed.
        answers = false;
        await planner.ScheduleAsync(draft, configuration, new IntelligencePreferences());
        Assert.Equal(LiveCloudPlanningState.Fallback, planner.State);
    }

    [Fact]
    public async Task StepMergesWithTheNextOne()
    {
        // The example installs three steps, so merging the first removes the second's id and
        // leaves two steps.
        var project = await new ProjectLibrary(null, Path.Combine(_root, "Sessions"), null).InstallExampleAsync(
            new("en-US", "Guide", "Tag", [new("A", "One", "1"), new("B", "Two", "2"), new("C", "Three", "3")]));
        var (first, second) = (project.Manifest.Steps[0].Id, project.Manifest.Steps[1].Id);
        var merged = await ProjectManifestStore.MergeRecordingStepWithNextAsync(project, first);
        Assert.Equal(second, merged!.RemovedStepId);
        Assert.Equal(2, merged.Saved.Steps.Count);
        // The last step has no next one to merge with.
        Assert.Null(await ProjectManifestStore.MergeRecordingStepWithNextAsync(project with { Manifest = merged.Saved },
            merged.Saved.Steps[^1].Id));
    }

    [Fact]
    public async Task CatalogMusicDownloadsAndRefusesAnotherHost()
    {
        var track = RecordingMusicCatalog.Tracks[1];
        var hop = 0;
        // hop counts requests on this server. The first one is redirected to the track's own
        // download URL with an extra query, and only the follow-up gets the body that must land in
        // the file.
        using var server = new LocalServer(_ => hop++ == 0
            ? new(302, Location: track.Download.AbsoluteUri + "?mirror")
            : new(200, new { audio = "mp3" }));
        using var client = server.Client();
        using var file = new MemoryStream();
        await RecordingMusicDownload.CopyAsync(track.Id, file, client, default);
        Assert.Equal("{\"audio\":\"mp3\"}", System.Text.Encoding.UTF8.GetString(file.ToArray()));
        // A redirect to a different host must fail with HttpRequestException instead of being
        // followed.
        using var elsewhere = new LocalServer(_ => new(302, Location: "https://example.com/other.mp3"));
        using var other = elsewhere.Client();
        await Assert.ThrowsAsync<HttpRequestException>(() => RecordingMusicDownload.CopyAsync(track.Id, new MemoryStream(), other, default));
    }

    [Fact]
    public async Task ConnectionTestAsksForTheModel()
    {
        // Only the path of test-model answers 200. Any other model gets 401, which must come back
        // as Rejected with the status kept.
        using var server = new LocalServer(request => new(request.Path == "/v1/models/test-model" ? 200 : 401));
        var planner = new CloudDocumentPlanner(null, null, new CloudDiagnostics(Path.Combine(_root, "cloud.json")));
        Task<CloudDiagnosticEntry> TestAsync(string model) => planner.TestConnectionAsync(new CloudIntelligenceConfiguration
        {
            Endpoint = new($"http://127.0.0.1:{server.Port}/v1"), ApiKey = "test-key", Model = model
        });
        Assert.Equal(CloudRequestOutcome.Succeeded, (await TestAsync("test-model")).Outcome);
        var refused = await TestAsync("other");
        Assert.Equal((CloudRequestOutcome.Rejected, (int?)401), (refused.Outcome, refused.HttpStatus));
    }

    [Fact]
    public void RecordedClickIsTheLeftClickRulesName()
    {
        // The recorder writes a left click as Click; rules that name LeftClick must see it.
        var box = new DesktopControlReading(1, 2, [3], "checkbox", "Notepad", "Options", true, false, null, false);
        Assert.True(DesktopControlEvidence.NeedsSelectionConfirmation(ActionKind.Click, box, box));
    }
}
