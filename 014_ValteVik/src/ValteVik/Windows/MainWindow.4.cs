using System.Runtime.InteropServices;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text.Json;
using Windows.Storage;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using ValteVik.Windows.Capture;
using ValteVik.Windows.Project;
using ValteVik.Windows.Export;
using ValteVik.Windows.Integrations;
using ValteVik.Windows.Settings;
using ValteVik.Windows.Licensing;
using ValteVik.Windows.RegionPicker;
using ValteVik.Windows.Services;
using ValteVik.Windows.Storage;
using ValteVik.Windows.Update;
using Windows.Graphics.Capture;
using Windows.Foundation;
using Windows.UI;
using WinRT.Interop;

namespace ValteVik.Windows;

public sealed partial class MainWindow : Window
{
    private sealed partial class OnboardingReadinessCheck
    {
        internal RecordingEnvironmentReport CheckEnvironment()
        {
            return RecordingEnvironmentProbe.Check(
                RecordingRequest.PrimaryDisplay,
                location.PrepareCaptureFolder(WindowsVideoRecorder.DefaultStorageRoot),
                null);
        }

        internal void AddResult(string key, string? detail = null)
        {
            Border card = OnboardingCard(dyt.LicenseText(key), detail);
            // Only the first card's status text gets the automation id and the polite live
            // setting, so screen readers announce the first result and the id stays unique. A card
            // whose child is not a StackPanel starting with a TextBlock is added without either.
            if (view.Results.Children.Count == 0
                && card.Child is StackPanel content
                && content.Children[0] is TextBlock status)
            {
                AutomationProperties.SetAutomationId(status, "OnboardingReadinessStatus");
                AutomationProperties.SetLiveSetting(status, AutomationLiveSetting.Polite);
            }
            view.Results.Children.Add(card);
        }
    }

    private sealed partial class ShowcaseState
    {
        public MainWindow window;
        public TextBlock exampleLabel;
        public bool configuring;
        public ComboBox selector;
        public int revision;
        public Showcase selected;
        public Slider playback;
        public ExampleProjectText sample;
        public TextBlock caption;
        public Image image;
        public ToggleButton mark;
        public TextBlock stepNumber;
        public Border highlight;
        public int? displayedStep;
        public StackPanel root;
        public TextBlock title;
        public Dictionary<Showcase, string> labels;
        public Dictionary<Showcase, ToggleButton> buttons;
        public StackPanel videoTimeline;
        public TextBlock captureSequence;
        public TextBlock captureSaved;
        public TextBlock exampleTitle;
        public TextBlock formats;
        public string[] targets;
        public Dictionary<Showcase, int> selectedExamples;

        internal string StepText(int step)
        {
            // Step 2 reads the text for key "ShowcaseDemoStep2".
            return window.LicenseText("ShowcaseDemoStep" + step.ToString());
        }

        internal void OnSizeChanged(object sender, SizeChangedEventArgs args)
        {
            // The example label collapses when the width is below 375 so the narrow layout keeps
            // room for the rest.
            exampleLabel.Visibility = args.NewSize.Width < 375d ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Work from an earlier Select or refresh is stale once the window has closed, the revision
        /// has moved on, the onboarding panel is hidden or this showcase root has left the details
        /// panel.
        /// </summary>
        internal bool IsCurrent(int version)
        {
            return !window._windowClosed
                && version == revision
                && window.OnboardingPanel.Visibility == Visibility.Visible
                && window.OnboardingDetails.Children.Contains(root);
        }

        internal void Select(Showcase next)
        {
            // Setting IsChecked, ItemsSource and SelectedIndex below raises selection and toggle
            // events. While configuring is true, the example-selection and button handlers ignore
            // them, so the showcase refreshes only once, from the call at the end.
            configuring = true;
            selected = next;
            title.Text = labels[next];
            foreach (var (kind, button) in buttons)
            {
                button.IsChecked = kind == next;
            }
            selector.Visibility = next == Showcase.Video ? Visibility.Collapsed : Visibility.Visible;
            mark.Visibility = next == Showcase.Reply ? Visibility.Visible : Visibility.Collapsed;
            videoTimeline.Visibility = next == Showcase.Video ? Visibility.Visible : Visibility.Collapsed;
            captureSequence.Visibility = captureSaved.Visibility = next == Showcase.Capture ? Visibility.Visible : Visibility.Collapsed;
            string? titleKey = next switch
            {
                Showcase.Guide => "ShowcaseGuideTitle",
                Showcase.Reply => "ShowcaseReplyTitle",
                _ => null
            };
            exampleTitle.Visibility = titleKey == null ? Visibility.Collapsed : Visibility.Visible;
            exampleTitle.Text = titleKey == null ? string.Empty : window.LicenseText(titleKey);
            formats.Text = next == Showcase.Video ? "MP4 · MOV · M4V" : "PDF · HTML";
            formats.Visibility = next is Showcase.Guide or Showcase.Video ? Visibility.Visible : Visibility.Collapsed;
            // Capture lists the capture targets. Every other showcase lists the sample project's
            // step titles.
            selector.ItemsSource = next == Showcase.Capture
                ? targets
                : sample.Steps.Select(step => step.Title).ToArray();
            // A showcase that has not been picked before starts at its first item, because
            // GetValueOrDefault returns 0.
            selector.SelectedIndex = selectedExamples.GetValueOrDefault(next);
            AutomationProperties.SetAutomationId(selector, next == Showcase.Capture ? "OnboardingCaptureTarget" : "OnboardingExampleSteps");
            AutomationProperties.SetName(selector, window.LicenseText(next == Showcase.Capture ? "ShowcaseTarget" : "ShowcaseSteps"));
            configuring = false;
            // The refresh is not awaited, so Select returns before it finishes.
            RefreshAsync();
        }

        internal async void OnExampleSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Replacing ItemsSource can leave SelectedIndex at -1. That is not a user choice, so
            // it is neither stored nor refreshed.
            if (configuring || selector.SelectedIndex < 0)
            {
                return;
            }
            selectedExamples[selected] = selector.SelectedIndex;
            await RefreshAsync();
        }

        internal async void OnMarkChecked(object sender, RoutedEventArgs e)
        {
            await RefreshAsync();
        }

        internal async void OnMarkUnchecked(object sender, RoutedEventArgs e)
        {
            await RefreshAsync();
        }

        internal async void OnPlaybackChanged(object sender, RangeBaseValueChangedEventArgs e)
        {
            await RefreshAsync();
        }
    }

    private sealed class ShowcaseButtonClick
    {
        public Showcase kind;
        public ShowcaseState state;

        internal void OnClick(object sender, RoutedEventArgs e)
        {
            // Clicks that arrive while Select is still configuring the controls are ignored.
            if (!state.configuring)
            {
                state.Select(kind);
            }
        }
    }

    private sealed class ShowcaseButtonUncheck
    {
        public ToggleButton button;
        public ShowcaseButtonClick click;

        internal void OnUnchecked(object sender, RoutedEventArgs e)
        {
            // Clicking the toggle that is already selected unchecks it. It is checked again, with
            // configuring raised, so exactly one showcase button always stays checked.
            if (!click.state.configuring && click.state.selected == click.kind)
            {
                click.state.configuring = true;
                button.IsChecked = true;
                click.state.configuring = false;
            }
        }
    }

    private sealed class OriginalCaptionExport
    {
        public string source;
        public double duration;

        internal async Task ExportAsync(RecordingExportTarget attempt, CancellationToken token)
        {
            // A false result from SaveAsync is turned into RecordingExportSourceChangedException,
            // so callers handle it as a source change rather than a normal finish.
            if (!await OriginalCaptionExporter.SaveAsync(source, attempt.Path, duration, token, attempt))
            {
                throw new RecordingExportSourceChangedException();
            }
        }
    }

    private sealed class RecordingExportReveal
    {
        public Func<RecordingExportTarget, CancellationToken, Task> export;
        public MainWindow window;

        internal async Task<bool> RevealAsync(RecordingExportedFile file, CancellationToken token)
        {
            // With no published file there is nothing to show, and the result is false.
            if (file == null)
            {
                return false;
            }
            // The verified stream stays open until the Explorer reveal has returned.
            await using (FileStream verified = await file.OpenVerifiedAsync(token))
            {
                StorageFile storageFile = await StorageFile.GetFileFromPathAsync(file.Path).AsTask(token);
                return await window.RevealFileInExplorerAsync(storageFile, token);
            }
        }
    }

    private sealed class RecordingExportAttempt
    {
        public RecordingExportTarget attempt;
        public RecordingExportReveal reveal;

        internal Task RunAsync(CancellationToken token)
        {
            // The export runs off the calling thread. A token that is already cancelled also keeps
            // it from starting.
            return Task.Run(() => reveal.export(attempt, token), token);
        }

        internal Task<bool> RevealAsync(CancellationToken token)
        {
            return reveal.RevealAsync(attempt.PublishedFile, token);
        }
    }

    private sealed class QueuedProjectPath
    {
        public QueuedProjectFile next;

        internal Task<string> GetPathAsync()
        {
            // The path is already known; it is wrapped in a completed task to fit the async
            // signature.
            return Task.FromResult(next.Path);
        }
    }

    private sealed class ProjectExportContext
    {
        public OpenedProject project;
        public CancellationToken token;

        internal ProjectPackageExporter.RecoveryReview ReviewRecovery()
        {
            return ProjectPackageExporter.ReviewRecovery(project);
        }
    }

    private sealed class ProjectPackagePreparation
    {
        public ProjectPackageExporter exporter;
        public ProjectPackageExporter.RecoveryReview review;
        public OpenedRecordingFile recording;
        public RecordingTrimState edits;
        public BrowserNarrationSource narration;
        public ProjectExportContext context;

        internal Task<ProjectPackageExporter.PreparedPackage> PrepareAsync()
        {
            return exporter.PrepareFromEditorAsync(context.project, recording, edits, narration, context.token, review);
        }
    }

    private sealed class ProjectPackageExport
    {
        public MainWindow window;
        public long? navigation;
        public OpenedProject project;
        public ProjectPackageExporter.PreparedPackage prepared;

        internal bool CanContinue()
        {
            // Once the window closes or the application starts exiting, the export stops. With a
            // navigation value it also needs CanContinueProjectExport to agree; without one it
            // continues.
            if (!window._windowClosed && !window._applicationExitInProgress)
            {
                if (navigation.HasValue)
                {
                    return window.CanContinueProjectExport(project, navigation.GetValueOrDefault());
                }
                return true;
            }
            return false;
        }
    }

    private sealed class ProjectPackageWrite
    {
        public string path;
        public ProjectPackageDestination destination;
        public ProjectPackageExport export;

        internal Task<ProjectPackageDestination> CaptureDestinationAsync()
        {
            // The destination is captured under the window's lifetime token rather than the export
            // token.
            return ProjectPackageDestination.CaptureAsync(path, export.window._lifetimeCancellation.Token);
        }

        internal Task WriteAsync(CancellationToken token)
        {
            return Task.Run(() => export.prepared.WriteAsync(destination, token), token);
        }

        internal async Task<bool> RevealAsync(CancellationToken token)
        {
            await using (FileStream archive = await destination.OpenVerifiedArchiveAsync(token))
            {
                StorageFile storageFile = await StorageFile.GetFileFromPathAsync(destination.Path).AsTask(token);
                return await export.window.RevealFileInExplorerAsync(storageFile, token);
            }
        }
    }

    private sealed class ProjectScreenshotInsertion
    {
        public MainWindow window;
        public Guid? insertion;
        public CancellationToken token;
        public OpenedProject project;
        public ScreenshotSelection capture;
        public string title;
        public DateTimeOffset capturedAt;

        internal bool CanContinue()
        {
            // Insertion stops while a project video is showing, and when the current project is
            // not this one or was created at a different time.
            return !window._windowClosed
                && !window._applicationExitInProgress
                && !window.ShowingProjectVideo
                && window.TryGetCurrentProject(project, out OpenedProject current)
                && current.Manifest.CreatedAt == project.Manifest.CreatedAt;
        }

        internal Task<SavedProjectStepEdit> InsertAsync()
        {
            // Only scrolling captures pass the access check for scrolling screenshots; other
            // captures pass null.
            return ProjectManifestStore.InsertProjectScreenshotAsync(
                project,
                insertion,
                capture.Png,
                capture.Region,
                title,
                capturedAt,
                capture.IsScrolling,
                token,
                capture.IsScrolling ? new Action(window.RequireScrollingScreenshotAccess) : null);
        }
    }

    private sealed partial class ScreenshotReplyExport
    {
        public MainWindow window;
        public long navigation;
        public CancellationToken token;
        public OpenedProject project;
        public ScreenshotReplyDelivery delivery;
        public ScreenshotReplyFormat encoding;

        internal bool CanContinue()
        {
            // Besides the navigation check, the window must still have this same project open.
            return window.CanContinueProjectExport(project, navigation) && window._openedProject == project;
        }

        internal Task<byte[]> RenderAsync()
        {
            return delivery.RenderPngAsync(window.CurrentExportEntitlement, token);
        }

        internal Task<bool> AuthorizeAsync()
        {
            // CanContinue is handed to the authorization so it can re-check that the export is
            // still wanted while it confirms the entitlement.
            return delivery.AuthorizeAsync(ConfirmEntitlementAsync, CanContinue, window.CurrentExportEntitlement, token);
        }
    }
}
