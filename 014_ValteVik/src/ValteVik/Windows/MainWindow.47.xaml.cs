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
    /// Holds no state, so the single shared Instance serves every caller.
    /// </summary>
    private sealed class Lambdas
    {
        public static readonly Lambdas Instance = new();

        internal bool HasUnsavedReply(ScreenshotReplyWindow editor)
        {
            // An editor counts as unsaved while it cannot close after saving.
            return !editor.CanCloseAfterSaving;
        }

        internal bool HasUnsavedReplyOnClose(ScreenshotReplyWindow editor)
        {
            return !editor.CanCloseAfterSaving;
        }

        internal Task<bool> LaunchUriAsync(Uri uri, CancellationToken cancellation)
        {
            // The token cancels the launch operation through AsTask.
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
            // A new scanner is created for each scan, using the given language.
            return new Services.WindowsSensitiveContentScanner(language)
                .ScanVisualSampleAsync(png, token);
        }

        internal string SelectExampleStepTitle(ExampleStepText step)
        {
            return step.Title;
        }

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

        internal long AddRetentionBytes(long bytes,
                                        ProjectRetentionCandidate item)
        {
            // Saturating sum: the item adds at most the room left below long.MaxValue, so a
            // running total never wraps negative. For example, a total of long.MaxValue - 10 plus
            // an item of 50 gives long.MaxValue.
            return bytes + Math.Min(item.Bytes, long.MaxValue - bytes);
        }

        internal ProjectLibraryItem SelectRetentionProject(ProjectRetentionCandidate candidate)
        {
            return candidate.Project;
        }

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
            // Rounds to two decimals, away from zero: 1.237 becomes 1.24. A result of exactly 1,
            // such as 0.999 rounding to 1, is stored as null rather than 1.
            var resolved = Math.Round(scale * 100.0, MidpointRounding.AwayFromZero) / 100.0;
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
            // Turns the zero-based index into a one-based step number: index 0 becomes 1.
            return (step, index + 1);
        }

        internal bool IsNumberedVisibleStep((CaptureStep Step, int Index) item)
        {
            // Cursor path and cursor highlight steps get no visible number, and neither do skipped
            // steps.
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
    /// Captures what the cleanup needs. The window's lifetime token stops the removal once that
    /// token is cancelled.
    /// </summary>
    private sealed class ReviewedMediaCleanup
    {
        public ProjectLibrary library;
        public ProjectStorageReview review;
        public IReadOnlySet<Guid> busy;
        public MainWindow owner;

        internal Task<ProjectMediaCleanupResult> RemoveAsync()
        {
            return library.RemoveReviewedMediaAsync(review,
                                                    busy,
                                                    owner._lifetimeCancellation.Token);
        }
    }

    private sealed class ProjectDeletion
    {
        public MainWindow owner;
        public ProjectLibraryItem[] projects;
        public IReadOnlySet<Guid> busy;

        internal Task<ProjectLibraryDeletionResult> DeleteAsync()
        {
            // Deletion also runs under the window's lifetime token, and the busy set is passed
            // along with the projects.
            return owner._projectLibrary.DeleteAsync(projects, busy, owner._lifetimeCancellation.Token, true, false);
        }
    }

    private sealed partial class ExportDialogState
    {
        public Microsoft.UI.Xaml.Controls.TextBox watermarkText;
        public bool canBrand;
        public Microsoft.UI.Xaml.Controls.ToggleSwitch exportWatermark;
        public MainWindow owner;
        public CancellationTokenSource exportDriveAuthorization;
        public bool uploadToDrive;
        public ProjectExportFormat format;
        public OpenedProject project;
        public long navigation;
        public Microsoft.UI.Xaml.Controls.TextBlock driveConnectNotice;
        public bool dialogActive;
        public bool upgradeRequested;
        public Microsoft.UI.Xaml.Controls.ContentDialog dialog;
        public PdfPageLayout layout;
        public ExportEntitlement entitlement;
        public ProjectExportFormat? lockedFormat;
        public bool currentOnly;
        public ProjectImageQuality imageQuality;
        public RedactionReviewTarget? reviewTarget;
        public ExportRangeSummary range;
        public TutorialExportConfirmation confirmation;
        public Microsoft.UI.Xaml.Controls.TextBlock driveAccount;
        public Integrations.GoogleDriveConnectionClient.DriveAccount displayedDriveAccount;
        public DispatcherQueueTimer accessTimer;
        public Guid? selectedId;
        public Microsoft.UI.Xaml.Controls.TextBox organization;
        public Microsoft.UI.Xaml.Controls.StackPanel controls;
        public Dictionary<ProjectExportFormat,
                          (Microsoft.UI.Xaml.Controls.Primitives.ToggleButton Button,
                           Microsoft.UI.Xaml.Controls.TextBlock Title,
                           Microsoft.UI.Xaml.Controls.FontIcon Icon)> formatButtons;
        public Microsoft.UI.Xaml.Controls.Primitives.ToggleButton all;
        public Microsoft.UI.Xaml.Controls.Primitives.ToggleButton selected;
        public Microsoft.UI.Xaml.Controls.Primitives.ToggleButton standard;
        public Microsoft.UI.Xaml.Controls.Primitives.ToggleButton high;
        public Microsoft.UI.Xaml.Controls.TextBlock lockedBrand;
        public Microsoft.UI.Xaml.Controls.HyperlinkButton upgradeBrand;
        public Microsoft.UI.Xaml.Controls.StackPanel notionDestination;
        public Microsoft.UI.Xaml.Controls.TextBlock notionHint;
        public Microsoft.UI.Xaml.Controls.StackPanel brandSection;
        public Microsoft.UI.Xaml.Controls.StackPanel destination;
        public Microsoft.UI.Xaml.Controls.Primitives.ToggleButton localFile;
        public Microsoft.UI.Xaml.Controls.Primitives.ToggleButton googleDrive;
        public Microsoft.UI.Xaml.Controls.TextBlock driveHint;
        public Microsoft.UI.Xaml.Controls.TextBlock driveConnectHint;
        public Microsoft.UI.Xaml.Controls.HyperlinkButton driveConnect;
        public Microsoft.UI.Xaml.Controls.StackPanel presetPanel;
        public Dictionary<PdfLayoutPreset,
                          Microsoft.UI.Xaml.Controls.Primitives.ToggleButton> presets;
        public Microsoft.UI.Xaml.Controls.TextBlock layoutSummary;
        public Microsoft.UI.Xaml.Controls.TextBlock formatSummary;
        public Microsoft.UI.Xaml.Controls.TextBlock rangeNote;
        public Microsoft.UI.Xaml.Controls.TextBlock privacyNote;
        public Microsoft.UI.Xaml.Controls.Button review;
        public Microsoft.UI.Xaml.Controls.TextBlock privacyBlocked;
        public Microsoft.UI.Xaml.Controls.TextBlock qualitySummary;

        internal void UpdateWatermarkTextEnabled(object _, RoutedEventArgs __)
        {
            // The watermark text can be edited only when branding is allowed and the watermark
            // switch is on.
            watermarkText.IsEnabled = canBrand && exportWatermark.IsOn;
        }

        internal async void ConnectDriveClicked(object _, RoutedEventArgs __)
        {
            // The handler is async void and awaits sign-in, so the dialog's project may be stale
            // by the time it resumes. The navigation check guards everything after this point.
            await owner.SignInForDriveExportAsync(project, navigation);
            if (!owner.CanContinueProjectExport(project, navigation))
            {
                return;
            }
            // After sign-in with no drive account available, the user is told the account change
            // must be finished.
            if (driveConnectNotice is not null
                && !owner.TryGetDriveAccount(out _))
            {
                driveConnectNotice.Text = owner.LicenseText("DriveAccountChangedFinish");
            }
            owner.ReloadGoogleDriveConnection();
            dfr();
            // LocalFileClicked cancels this source while sign-in is awaited. Seeing it cancelled
            // here means the user left the drive flow, so the source is cleared and disposed, the
            // drive and upgrade choices are reset, and the dialog closes.
            var cancellation = exportDriveAuthorization;
            if (dialogActive && cancellation?.IsCancellationRequested == true)
            {
                exportDriveAuthorization = null;
                cancellation.Dispose();
                uploadToDrive = false;
                upgradeRequested = false;
                dialog.Hide();
                owner._statusText.Text = owner.LicenseText(owner._driveSetupCompletion
                    is null ? "DriveExportCancelled"
                    : "DriveAccountSetupCancelled");
            }
        }

        internal void UpgradeClicked(object _, RoutedEventArgs __)
        {
            // The flag is set before Hide so it is already true when the dialog has closed.
            upgradeRequested = true;
            dialog.Hide();
        }

        internal void LocalFileClicked(object _, RoutedEventArgs __)
        {
            // Switching to a local file cancels any drive sign-in still pending.
            // ConnectDriveClicked then sees the cancellation and closes the dialog.
            exportDriveAuthorization?.Cancel();
            uploadToDrive = false;
            dfr();
        }

        internal void GoogleDriveClicked(object _, RoutedEventArgs __)
        {
            uploadToDrive = true;
            dfr();
        }

        internal void AllStepsClicked(object _, RoutedEventArgs __)
        {
            currentOnly = false;
            dfr();
        }

        internal void SelectedStepClicked(object _, RoutedEventArgs __)
        {
            currentOnly = true;
            dfr();
        }

        internal void StandardQualityClicked(object _, RoutedEventArgs __)
        {
            imageQuality = ProjectImageQuality.Standard;
            dfr();
        }

        internal void HighQualityClicked(object _, RoutedEventArgs __)
        {
            imageQuality = ProjectImageQuality.High;
            dfr();
        }

        internal void ReviewClicked(object _, RoutedEventArgs __)
        {
            // Access is refreshed first so the pending review is taken from the latest manifest
            // and entitlement.
            RefreshAccess();
            reviewTarget = range.FirstPendingReview(currentOnly);
            // The dialog closes only when there is something to review, and reviewTarget then
            // stays set for the caller.
            if (reviewTarget is not null)
            {
                dialog.Hide();
            }
        }

        internal void PrimaryButtonClicked(ContentDialog _, ContentDialogButtonClickEventArgs args)
        {
            if (!owner.CanContinueProjectExport(project, navigation))
            {
                return;
            }
            args.Cancel = RefreshAccess();
            if (args.Cancel)
            {
                return;
            }
            // Notion documentation never goes to the drive, so it confirms without an account, the
            // same as a local export.
            if (! uploadToDrive
                || format == ProjectExportFormat.NotionDocumentation)
            {
                confirmation = CreateConfirmation(false);
                return;
            }
            try
            {
                // An upload is confirmed only for the account shown in the dialog.
                // RequireUploadAccount may throw when the connected account no longer matches.
                if (driveAccount.Visibility == Visibility.Visible
                    && displayedDriveAccount is { } displayed)
                {
                    owner._googleDrive.RequireUploadAccount(displayed);
                    confirmation = CreateConfirmation(false, displayed);
                    return;
                }
            }
            catch (Integrations.GoogleDriveConnectionException exception)
                when (exception.Error
                      == Integrations.GoogleDriveConnectionError.AccountChanged)
            {
                driveConnectNotice.Text =
                    owner.LicenseText("DriveExportConfirmAccountAgain");
            }
            catch (Exception exception)
                when (IsDriveCredentialError(exception))
            {
                driveConnectNotice.Text =
                    owner.LicenseText("DriveErrorCredentialStorage");
            }

            // Any path that did not confirm reaches here: the connection is reloaded, the dialog
            // refreshed through dfr, and the dialog is kept open.
            owner.ReloadGoogleDriveConnection();
            dfr();
            args.Cancel = true;
        }

        internal void SecondaryButtonClicked(ContentDialog _,
                                             ContentDialogButtonClickEventArgs args)
        {
            if (!owner.CanContinueProjectExport(project, navigation))
            {
                return;
            }
            args.Cancel = RefreshAccess();
            // The secondary button confirms only a local PNG export, and that is the only choice
            // built with shareWebPage set to true.
            if (!args.Cancel
                && format == ProjectExportFormat.Png
                && !uploadToDrive)
            {
                confirmation = CreateConfirmation(true);
            }
        }

        internal void AccessTimerTick(DispatcherQueueTimer _, object __)
        {
            // Each tick re-checks access while the export can continue, and closes the dialog once
            // the project or navigation it was opened for no longer applies.
            if (owner.CanContinueProjectExport(project, navigation))
            {
                _ = RefreshAccess();
                return;
            }
            dialog.Hide();
        }

        internal void DialogOpened(ContentDialog _, ContentDialogOpenedEventArgs __)
        {
            // dialogActive becomes true only once the dialog is open, so a cancellation seen
            // earlier in ConnectDriveClicked does not close it.
            dialogActive = true;
            accessTimer.Start();
        }

        internal TutorialExportConfirmation CreateConfirmation(bool shareWebPage,
                          Integrations.GoogleDriveConnectionClient.DriveAccount driveAccount = null)
        {
            var choice = new TutorialExportChoice(
                format,
                imageQuality,
                currentOnly ? selectedId : null,
                layout,
                driveAccount,
                canBrand && format != ProjectExportFormat.NotionDocumentation
                    ? new DocumentExportBrand(
                        organization.Text.Trim(),
                        exportWatermark.IsOn,
                        watermarkText.Text.Trim())
                    : null,
                shareWebPage);
            return new(project, choice, entitlement);
        }

        /// <summary>
        /// Returns true only when the entitlement or the project manifest changed since the last
        /// check. Callers set args.Cancel from this, so the dialog stays open and shows the new
        /// state instead of exporting with stale choices.
        /// </summary>
        internal bool RefreshAccess()
        {
            var latestEntitlement = owner.CurrentExportEntitlement();
            // The manifests are compared by reference, so a replaced manifest instance counts as a
            // change even if its contents are equal.
            var manifestChanged = owner.TryGetCurrentProject(
                                      project,
                                      out var latest)
                                  && !ReferenceEquals(
                                      project.Manifest,
                                      latest.Manifest);
            if (entitlement == latestEntitlement && !manifestChanged)
            {
                return false;
            }
            if (manifestChanged)
            {
                project = latest;
            }
            entitlement = latestEntitlement;
            canBrand = ExportEntitlementPolicy.AllowsBranding(entitlement);
            // A format the new entitlement no longer allows falls back to Pdf rather than staying
            // selected.
            if (!ExportEntitlementPolicy.Allows(entitlement, format))
            {
                format = ProjectExportFormat.Pdf;
            }
            // The range is analysed again against the possibly new manifest and entitlement, so
            // review targets and counts match what would be exported.
            range = ExportRangeSummary.Analyze(
                project.Manifest,
                entitlement,
                selectedId);
            dfr();
            return true;
        }

        internal void AddSection(string headingResource,
                                 UIElement[] rows)
        {
            // The first heading has no top margin, and later headings are set 10 apart from the
            // section above.
            controls.Children.Add(CreateHeading(
                headingResource,
                controls.Children.Count == 0 ? 0 : 10));
            foreach (var row in rows)
            {
                controls.Children.Add(row);
            }
        }

        internal TextBlock CreateHeading(string headingResource, int top)
        {
            return new()
            {
                Text = owner.LicenseText(headingResource),
                Margin = new(0, top, 0, 0),
                FontWeight = Microsoft.UI.Text.FontWeights.SemiBold
            };
        }
    }
}
