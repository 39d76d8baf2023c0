/*
 * Gathers the small named helpers that MainWindow passes around as delegates. The shared Lambdas
 * singleton supplies selectors, predicates, formatters, a saturating byte sum, record-copy helpers
 * for RecordingCanvas, and thin wrappers over the system URI launcher and the sensitive-content
 * scanner. ProjectDeletion bundles the owner window, the chosen projects and the busy set, so a
 * deletion can later run as a call with no arguments. None of these helpers alter their arguments:
 * the canvas helpers return new records built with with-expressions.
 */
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using ValteVik.Contracts;
using ValteVik.Windows.Export;
using ValteVik.Windows.Project;
using ValteVik.Windows.Settings;

namespace ValteVik.Windows;

public sealed partial class MainWindow
{
    /// <summary>
    /// Holds no instance state, so the one Instance object serves every caller.
    /// </summary>
    private sealed class Lambdas
    {
        public static readonly Lambdas Instance = new();

        /// <summary>
        /// True when the editor reports it cannot close after saving. HasUnsavedReplyOnClose below
        /// applies the identical test.
        /// </summary>
        internal bool HasUnsavedReply(ScreenshotReplyWindow editor)
        {
            return !editor.CanCloseAfterSaving;
        }

        internal bool HasUnsavedReplyOnClose(ScreenshotReplyWindow editor)
        {
            return !editor.CanCloseAfterSaving;
        }

        internal Task<bool> LaunchUriAsync(Uri uri, CancellationToken cancellation)
        {
            // The global:: prefix is needed because, inside namespace ValteVik.Windows, a bare
            // Windows.System would resolve under ValteVik.Windows. The token is applied through
            // AsTask to the returned task.
            return global::Windows.System.Launcher.LaunchUriAsync(uri).AsTask(cancellation);
        }

        internal ProjectLibraryItem SelectRowProject(ProjectLibraryRow row)
        {
            return row.Project;
        }

        internal string SelectProjectName(ProjectLibraryItem project)
        {
            return project.Name;
        }

        internal Task<IReadOnlyList<LogicalRect>> ScanSensitiveContentAsync(string language,
                                                                            byte[] png,
                                                                            CancellationToken token)
        {
            // Builds a fresh scanner for the given language on every call and passes the PNG bytes
            // and token straight through.
            return new Services.WindowsSensitiveContentScanner(language)
                .ScanVisualSampleAsync(png, token);
        }

        internal string SelectExampleStepTitle(ExampleStepText step)
        {
            return step.Title;
        }

        /// <summary>
        /// Included means not skipped. IsIncludedTimelineStep repeats the test and IsSkippedStep is
        /// its inverse.
        /// </summary>
        internal bool IsIncludedStep(CaptureStep step)
        {
            return !step.IsSkipped;
        }

        internal bool IsIncludedTimelineStep(CaptureStep step)
        {
            return !step.IsSkipped;
        }

        internal bool IsSkippedStep(CaptureStep step)
        {
            return step.IsSkipped;
        }

        internal double? SelectRecordingTime(CaptureStep step)
        {
            return step.RecordingTime;
        }

        internal RecordingCaption SelectCaptionCue(RecordingCaptionEntry item)
        {
            return item.Cue;
        }

        internal ProjectLibraryItem SelectCardItem(ScreenshotLibraryCard card)
        {
            return card.Item;
        }

        internal ProjectLibraryItem SelectCardProject(ScreenshotLibraryCard card)
        {
            return card.Item;
        }

        internal string SelectManifestPath(ProjectLibraryItem item)
        {
            return item.ManifestPath;
        }

        /// <summary>
        /// Saturating sum that suits an aggregate over retention candidates. The added amount is
        /// capped at the room left below long.MaxValue. For example, with bytes = long.MaxValue -
        /// 10 and item.Bytes = 50, Min gives 10 and the total stops at long.MaxValue instead of
        /// wrapping negative.
        /// </summary>
        internal long AddRetentionBytes(long bytes,
                                        ProjectRetentionCandidate item)
        {
            return bytes + Math.Min(item.Bytes, long.MaxValue - bytes);
        }

        internal ProjectLibraryItem SelectRetentionProject(ProjectRetentionCandidate candidate)
        {
            return candidate.Project;
        }

        /// <summary>
        /// Returns a copy with FillsCanvas off, leaving the passed canvas unchanged. SetFillsCanvas
        /// is the opposite.
        /// </summary>
        internal RecordingCanvas ClearFillsCanvas(RecordingCanvas current)
        {
            return current with { FillsCanvas = false };
        }

        internal RecordingCanvas SetFillsCanvas(RecordingCanvas current)
        {
            return current with { FillsCanvas = true };
        }

        internal bool HasSegment(RecordingVideoSegment? segment)
        {
            return segment is not null;
        }

        internal string FormatExportFormat(RecordingVideoExportFormat value)
        {
            return value.ToString().ToUpperInvariant();
        }

        internal string FormatFps(int fps)
        {
            return $"{fps} fps";
        }

        /// <summary>
        /// A null VideoScale is the same state that WithVideoScale produces for a scale of exactly
        /// 1.
        /// </summary>
        internal RecordingCanvas ResetVideoScale(RecordingCanvas canvas)
        {
            return canvas with { VideoScale = null };
        }

        internal double SelectResolvedScale(RecordingCanvas canvas)
        {
            return canvas.ResolvedScale;
        }

        internal RecordingCanvas WithVideoScale(RecordingCanvas canvas,
                                                double scale)
        {
            // Rounds to two decimals, with halves going away from zero. For example, 1.236 becomes
            // 123.6, then 124, then 1.24.
            var resolved = Math.Round(scale * 100.0, MidpointRounding.AwayFromZero) / 100.0;
            // A rounded scale of exactly 1 is stored as null. For example, 0.999 becomes 99.9,
            // rounds to 100, and ends up as null.
            return canvas with { VideoScale = resolved == 1 ? null : resolved };
        }

        internal double SelectInset(RecordingCanvas canvas)
        {
            return canvas.Inset;
        }

        internal RecordingCanvas WithInset(RecordingCanvas canvas,
                                           double value)
        {
            return canvas with { Inset = value };
        }

        internal double SelectCornerRadius(RecordingCanvas canvas)
        {
            return canvas.CornerRadius;
        }

        internal RecordingCanvas WithCornerRadius(RecordingCanvas canvas,
                                                  double value)
        {
            return canvas with { CornerRadius = value };
        }

        internal double SelectShadow(RecordingCanvas canvas)
        {
            return canvas.Shadow;
        }

        internal RecordingCanvas WithShadow(RecordingCanvas canvas,
                                            double value)
        {
            return canvas with { Shadow = value };
        }

        internal int? SelectClipLane(RecordingVideoClip clip)
        {
            return clip.Lane;
        }

        internal (CaptureStep Step, int Index) NumberStep(CaptureStep step,
                                                          int index)
        {
            // Turns the zero-based position into a one-based step number, so the first step gets
            // 1.
            return (step, index + 1);
        }

        internal bool IsNumberedVisibleStep((CaptureStep Step, int Index) item)
        {
            // A step is counted only if it is not skipped and is not a cursor-path or
            // cursor-highlight action.
            return !item.Step.IsSkipped
                && item.Step.Kind is not ActionKind.CursorPath
                                     and not ActionKind.CursorHighlight;
        }

        internal TimeSpan? SelectStepStart((CaptureStep Step, int Index, TimeSpan? StepStart) item)
        {
            return item.StepStart;
        }

        internal DateTimeOffset SelectCreatedAt(ProjectLibraryItem project)
        {
            return project.CreatedAt;
        }
    }

    /// <summary>
    /// All three fields must be set before DeleteAsync is called. Nothing here checks them.
    /// </summary>
    private sealed class ProjectDeletion
    {
        public MainWindow owner;
        public ProjectLibraryItem[] projects;
        public IReadOnlySet<Guid> busy;

        internal Task<ProjectLibraryDeletionResult> DeleteAsync()
        {
            // Deletes through the owner's project library using the owner's _lifetimeCancellation
            // token, so the operation follows that token's cancellation.
            return owner._projectLibrary.DeleteAsync(projects, busy, owner._lifetimeCancellation.Token, true, false);
        }
    }
}
