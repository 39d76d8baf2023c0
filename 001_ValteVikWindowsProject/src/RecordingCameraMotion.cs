/*
 * Combines scene layouts with a map from output time to source time. To answer a playback time, it
 * first maps it to source time, then looks up the layout and any transition at that point. It also
 * saves both parts to, and restores them from, a JSON string holding the scenes and the timing
 * segments.
 */
using System.Buffers.Binary;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace ValteVik.Windows.Project;

/// <summary>Scene layout and generated playback timing for the final recording.</summary>
public sealed class RecordingCameraMotion
{
    /// <summary>
    /// Input identifiers, typed as double.
    /// </summary>
    public const double ScreenInput = 0;
    public const double CameraInput = 1;
    public const double BackgroundInput = 2;
    private readonly RecordingCameraScenes _scenes;
    private readonly RecordingVideoTimeMap _timeline;
    public RecordingCameraMotion(RecordingCameraScenes scenes, RecordingVideoTimeMap timeline)
    {
        _scenes = scenes;
        _timeline = timeline;
    }
    public double SourceTimeFor(double outputTime) => _timeline.SourceTimeFor(outputTime);
    public (RecordingCameraLayout Layout, RecordingCameraTransition? Transition) At(double outputTime)
    {
        var sourceTime = SourceTimeFor(outputTime);
        // The transition lookup also receives the time map along with the source time.
        return (_scenes.LayoutAt(sourceTime), _scenes.TransitionAt(sourceTime, _timeline));
    }
    public string Serialize() => new JsonObject
    {
        ["cameraScenes"] = _scenes.Write(null),
        ["segments"] = JsonSerializer.SerializeToNode(_timeline.Segments)
    }.ToJsonString();
    public static RecordingCameraMotion Parse(string value)
    {
        using var document = JsonDocument.Parse(value);
        var root = document.RootElement;
        var scenes = RecordingCameraScenes.Read(root) ?? throw new InvalidDataException("Camera scenes are missing.");
        // A null result from deserialization is treated as missing timing.
        var segments = JsonSerializer.Deserialize<RecordingVideoSegment[]>(root.GetProperty("segments")) ?? throw new InvalidDataException("Camera scene timing is missing.");
        // Segments are split by ShowsVideo into two source sequences, shown first and hidden
        // second, for the time map.
        return new(scenes, new RecordingVideoTimeMap(segments.Where(segment => segment.ShowsVideo).Select(segment => segment.Source),
            segments.Where(segment => !segment.ShowsVideo).Select(segment => segment.Source)));
    }
}
