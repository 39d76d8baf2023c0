using System.Text.Json;
using ValteVik.Contracts;

namespace ValteVik.Tests.Contracts;

public class ManifestJsonTests
{
    private static SessionManifest Manifest() => new()
    {
        SchemaVersion = SessionManifest.CurrentSchemaVersion, OriginPlatform = CapturePlatform.MacOS, Id = Guid.NewGuid(), Name = "Guide",
        CreatedAt = DateTimeOffset.UnixEpoch, UpdatedAt = DateTimeOffset.UnixEpoch, Mode = CaptureMode.Steps, Target = CaptureTarget.Region,
        RegionRect = new LogicalRect(1, 2, 300, 200), SourceLanguage = "en", Tags = ["a"], IsFinished = true,
        Steps =
        [
            new CaptureStep
            {
                Id = Guid.NewGuid(), Kind = ActionKind.DoubleClick, Target = new ActionTarget { AncestryLabels = ["Window"], Label = "OK" },
                CapturedAt = DateTimeOffset.UnixEpoch, DisplayID = 1, DisplayFrame = new LogicalRect(0, 0, 1920, 1080), ScaleFactor = 2,
                ActionPoint = new LogicalPoint(10.5, 20), IsOutcomeUnchangedConfirmed = false, Title = "Click OK", Caption = "",
                IsSkipped = false, IsFramed = true, FramingTightness = 3, ShowsClickHighlight = true,
                Annotations = [StepAnnotation.CreateDefault(AnnotationKind.Arrow, new LogicalRect(0, 0, 800, 600), "")]
            }
        ]
    };

    [Fact]
    public void WrittenManifestReadsBackWithItsWireShape()
    {
        var manifest = Manifest();
        var json = JsonSerializer.Serialize(manifest, ManifestJson.Options);
        using (var document = JsonDocument.Parse(json))
        {
            var root = document.RootElement;
            Assert.Equal("macOS", root.GetProperty("originPlatform").GetString());
            var step = root.GetProperty("steps")[0];
            Assert.Equal("doubleClick", step.GetProperty("kind").GetString());
            // A rect is written as two nested number pairs, not as an object.
            Assert.Equal("[[0,0],[1920,1080]]", step.GetProperty("displayFrame").GetRawText());
            // Optional members left null are omitted, not written as null.
            Assert.False(step.TryGetProperty("dragEndPoint", out _));
        }
        var read = ManifestJson.Read(json);
        // Writing back what was read must give identical JSON, so member order and formatting
        // survive a round trip.
        Assert.Equal(json, JsonSerializer.Serialize(read, ManifestJson.Options));
        Assert.Equal(manifest.Steps[0].Annotations[0], read.Steps[0].Annotations[0]);
        Assert.Equal(new LogicalPoint(10.5, 20), read.Steps[0].ActionPoint);
    }

    [Fact]
    public void UnknownFieldsSurviveAndMissingRequiredFieldsFail()
    {
        var node = System.Text.Json.Nodes.JsonNode.Parse(JsonSerializer.Serialize(Manifest(), ManifestJson.Options))!.AsObject();
        // Unrecognized properties are kept on read and written out again.
        node["futureField"] = 7;
        Assert.Contains("\"futureField\"", JsonSerializer.Serialize(ManifestJson.Read(node.ToJsonString()), ManifestJson.Options));
        node.Remove("isFinished");
        Assert.ThrowsAny<JsonException>(() => ManifestJson.Read(node.ToJsonString()));
        // isFinished is restored so that only the unknown enum name can cause the failure below.
        node["isFinished"] = true;
        // An unknown enum name fails the read instead of falling back to a default.
        node["mode"] = "noSuchMode";
        Assert.ThrowsAny<JsonException>(() => ManifestJson.Read(node.ToJsonString()));
    }
}
