/*
 * Builds a finished three-step desktop example session from localized text and serves its bundled
 * screenshots. MakeManifest pairs each step text with a fixed action point, and OpenArtwork loads
 * the matching embedded PNG for a locale.
 */
using System.Collections.Generic;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using ValteVik.Contracts;

namespace ValteVik.Windows.Project;

public sealed record ExampleStepText(string Target, string Title, string Caption);
public sealed record ExampleProjectText(string Locale, string Name, string Tag, IReadOnlyList<ExampleStepText> Steps);

public static class ExampleProjectCatalog {
    public static readonly Guid ProjectId = Guid.Parse("AC000001-0000-4000-8000-000000000001");
    /// <summary>
    /// One logical point per example step; its length also fixes the step count MakeManifest
    /// accepts.
    /// </summary>
    static readonly LogicalPoint[] ActionPoints = [new(272, 154), new(720, 430), new(1190, 790)];

    internal static SessionManifest MakeManifest(ExampleProjectText text) {
        // Any other step count throws before building, which keeps ActionPoints[index] below in
        // range.
        if (text.Steps.Count != ActionPoints.Length) { throw new InvalidDataException("The example project needs three steps."); }
        var now = DateTimeOffset.UtcNow;
        var steps = text.Steps.Select((step, index) => {
            // Only the second step (index 1) types, getting an Edit role, text intent and no click
            // highlight; the others are button clicks with a 20-radius, 5-width highlight.
            bool typing = index == 1;
            // Times advance one second per step from one shared timestamp, and file names are
            // one-based and four digits, e.g. index 0 gives step-0001.png.
            return new CaptureStep {
                Id = Guid.NewGuid(), Kind = typing ? ActionKind.Typing : ActionKind.Click,
                Target = new ActionTarget { Label = step.Target, Role = typing ? "Edit" : "Button", AppName = "ValteVik", AncestryLabels = new List<string>() },
                CapturedAt = now.AddSeconds(index), ScreenshotFile = $"step-{index + 1:0000}.png",
                DisplayID = 1, DisplayFrame = new LogicalRect(0, 0, 1440, 900), ScaleFactor = 1,
                ActionPoint = ActionPoints[index], TypingIntent = typing ? TypingIntent.Text : null,
                Title = step.Title, Caption = step.Caption, IsOutcomeUnchangedConfirmed = false, IsSkipped = false,
                IsFramed = false, FramingTightness = 3, ShowsClickHighlight = !typing,
                ClickHighlightRadius = typing ? null : 20, ClickHighlightLineWidth = typing ? null : 5,
                Annotations = new List<StepAnnotation>()
            };
        }).ToList();
        // Every manifest built here shares the fixed ProjectId, while step Ids are new on each
        // call.
        return new SessionManifest {SchemaVersion = 2, OriginPlatform = CapturePlatform.Windows, Id = ProjectId, Name = text.Name,
            CreatedAt = now, UpdatedAt = now, Mode = CaptureMode.Desktop, Target = CaptureTarget.Desktop,
            SourceLanguage = text.Locale, NameIntelligenceSource = IntelligenceSource.Deterministic,
            Steps = steps, Tags = [text.Tag], IsFinished = true};
    }

    public static Stream OpenArtwork(string locale, int step) {
        // Unsupported locales fall back to en-US instead of failing.
        if (locale != "en-US" && locale != "ja-JP" && locale != "zh-CN") { locale = "en-US"; }
        return typeof(ExampleProjectCatalog).Assembly.GetManifestResourceStream($"ValteVik.Examples.{locale}-step-{step}.png")
            ?? throw new InvalidDataException("An example screenshot is missing.");
    }
}
