/*
 * Runs tutorial export and project package export from the main window, and opens, fills, reads
 * and closes the settings view. Export is a chain of awaited steps: guards, license setup, format
 * and entitlement, project preparation, the choice dialog, a second preparation, a frozen
 * snapshot, then local export or remote delivery to a web page, Notion or Google Drive. A
 * navigation revision is captured at the start and passed to CanContinueProjectExport after the
 * awaits; OpenSettingsView increments that revision. The settings side copies _preferences into
 * controls under _loadingSettingsControls, and ReadSettingsDraft turns the controls back into a
 * preferences copy plus an API key update.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Input;
using ValteVik.Windows.Project;
using ValteVik.Contracts;
using ValteVik.Windows.Capture;
using ValteVik.Windows.Export;
using ValteVik.Intelligence;
using ValteVik.Windows.Integrations;
using ValteVik.Windows.Licensing;
using ValteVik.Windows.RegionPicker;
using ValteVik.Windows.Settings;
using ValteVik.Windows.Update;
using ValteVik.Windows.VideoCompositing;
using Windows.Graphics;
using Windows.Graphics.Imaging;
using Windows.Media.Transcoding;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.Storage.Streams;
using Windows.System;

namespace ValteVik.Windows;

public sealed partial class MainWindow
{
    /// <summary>
    /// Callers may pass a format to skip the default-format lookup; with null the entitlement
    /// policy picks one from the saved preference.
    /// </summary>
    private async Task ExportTutorialAsync(ProjectExportFormat? requestedFormat = null)
    {
        // Returns quietly if an export is running, a preview or license dialog is open, no project
        // is open, or the button is disabled. Package export disables the same button, so the two
        // operations exclude each other.
        if (_tutorialExportInProgress
            || _tutorialPreviewOpen
            || _openedProject is not { } project
            || _licenseDialogOpen
            || !ExportProjectButton.IsEnabled)
        {
            return;
        }

        // Revision snapshot: if the user navigates away, for example by opening settings, the
        // later CanContinueProjectExport checks end the export.
        var navigation = _projectNavigationRevision;
        _tutorialExportInProgress = true;
        // Focus goes back to the export button only on paths where a dialog took it: refused
        // authorization, use of the project dialog, or a changed source.
        var restoreExportFocus = false;
        try
        {
            // Stays disabled for the whole export; the finally block re-enables it unless the
            // window has closed.
            ExportProjectButton.IsEnabled = false;
            await _licenseManager.InitializeAsync(_lifetimeCancellation.Token);
            if (!CanContinueProjectExport(project, navigation)) return;
            ApplyLicensePresentation();
            var entitlement = CurrentExportEntitlement();
            var format = requestedFormat
                         ?? ExportEntitlementPolicy.ResolveDefaultFormat(entitlement, _preferences.DefaultExportFormat);
            var formatName = ExportFormatName(format);
            // A disallowed format opens authorization with a predicate on the new entitlement. A
            // null result means the user declined, so the export stops and focus is restored.
            if (!ExportEntitlementPolicy.Allows(entitlement, format))
            {
                var access = await AuthorizeProjectExportAsync(
                    project,
                    navigation,
                    LicenseText("ExportProRequired", formatName),
                    value => ExportEntitlementPolicy.Allows(value, format));
                if (access is null)
                {
                    restoreExportFocus = true;
                    return;
                }
                entitlement = access.Value;
            }

            // Preparation may return null or a replacement project. Later steps use the
            // replacement, and null ends the export.
            var prepared = await PrepareTutorialProjectAsync(project, CancellationToken.None);
            if (prepared is null || !CanContinueProjectExport(prepared, navigation)) return;
            project = prepared;
            // Unsaved document text or tags block the export with a status message instead of
            // exporting stale content.
            if (HasPendingProjectEdits(project))
            {
                StatusText.Text = LicenseText("LibraryPackageSaveEdits");
                return;
            }
            RequireCurrentExportAccess(entitlement);
            // usedProjectDialog tells whether the project dialog took focus. A null confirmation
            // means the user cancelled.
            var (confirmation, usedProjectDialog) = await ChooseTutorialExportAsync(project, format, entitlement);
            restoreExportFocus = usedProjectDialog;
            if (confirmation is null || !CanContinueProjectExport(project, navigation)) return;
            // The reviewed entitlement replaces the earlier one, because the dialog may have
            // changed license access.
            var (reviewedProject, choice, reviewedEntitlement) = confirmation;
            entitlement = reviewedEntitlement;
            // Local delivery means a file export: no web page, no Drive account and not Notion.
            // For example, Markdown with no Drive account is local.
            var localDelivery = !choice.ShareWebPage
                                && choice.DriveAccount is null
                                && choice.Format != ProjectExportFormat.Notion;

            // Prepare the project again after the dialog, then freeze a snapshot
            // of the reviewed project for delivery.
            prepared = await PrepareTutorialProjectAsync(project, CancellationToken.None);
            if (prepared is null || !CanContinueProjectExport(prepared, navigation)) return;
            project = prepared;
            // Only remote deliveries check access again at this point.
            if (!localDelivery) RequireCurrentExportAccess(entitlement);
            // Validates the chosen step range against the entitlement and returns without a
            // message of its own if validation fails.
            if (!ValidateTutorialExportRange(
                    project, choice.StepId, entitlement)) return;
            if (HasPendingProjectEdits(project))
            {
                StatusText.Text = LicenseText("LibraryPackageSaveEdits");
                return;
            }
            // The snapshot is built from reviewedProject's directory and its session.json, not
            // from the re-prepared project. Every later delivery reads this frozen copy.
            var snapshot = await TutorialExportSnapshot.CaptureAsync(
                Path.Combine(reviewedProject.ProjectDirectory, "session.json"),
                CreateTutorialExportProject(
                    reviewedProject,
                    choice,
                    entitlement,
                    false),
                _lifetimeCancellation.Token);
            if (!CanContinueProjectExport(project, navigation)) return;
            // The local path hands off the project, snapshot and revision and returns. It does not
            // call RememberTutorialExportAsync here.
            if (localDelivery)
            {
                await RunLocalTutorialExportAsync(
                    project,
                    snapshot,
                    choice,
                    entitlement,
                    navigation);
                return;
            }

            // Remote paths save the choice first. The project is then resolved again, because the
            // opened project object may have been replaced during that await.
            await RememberTutorialExportAsync(choice, entitlement);
            if (!CanContinueProjectExport(project, navigation)
                || !TryGetCurrentProject(project, out project))
                return;
            // The dialog's format wins over the one resolved at the start.
            format = choice.Format;
            if (choice.ShareWebPage)
            {
                await ShareTutorialWebPageAsync(project, snapshot);
                return;
            }
            if (format == ProjectExportFormat.Notion)
            {
                // The Notion dialog gets the snapshot's delivery payload. The finally block
                // reloads the connection even if the dialog throws, so settings show its current
                // state.
                var notionExportPayload = snapshot.ForDelivery();
                try
                {
                    var publishDialog = new NotionPublishDialog(
                        RootLayout.XamlRoot, _notion, notionExportPayload,
                        LicenseText, _lifetimeCancellation.Token);
                    await publishDialog.ShowAsync();
                }
                finally
                {
                    ReloadNotionConnection();
                }
                return;
            }
            if (choice.DriveAccount is { } driveAccount)
            {
                // Same pattern as Notion: deliver the snapshot payload, then always reload the
                // Drive connection.
                var driveExportPayload = snapshot.ForDelivery();
                try
                {
                    var publishDialog = new GoogleDriveExportDialog(
                        RootLayout.XamlRoot, _googleDrive, driveExportPayload,
                        format, driveAccount,
                        LicenseText, GoogleDriveErrorText, _lifetimeCancellation.Token);
                    await publishDialog.ShowAsync();
                }
                finally { ReloadGoogleDriveConnection(); }
                return;
            }
        }
        catch (OperationCanceledException) when (_lifetimeCancellation.IsCancellationRequested)
        {
        }
        catch (ExportEntitlementChangedException)
        {
            // Each handler touches UI only while the window is open.
            if (!_windowClosed)
            {
                ApplyLicensePresentation();
                StatusText.Text = LicenseText("ExportAfterDowngrade");
            }
        }
        catch (TutorialExportSourceChangedException)
        {
            // A changed source ends the export with a status message and returns focus to the
            // button.
            restoreExportFocus = true;
            if (!_windowClosed)
                StatusText.Text = LicenseText("TutorialExportSourceChanged");
        }
        catch (TutorialExportDestinationChangedException)
        {
            if (!_windowClosed)
                StatusText.Text = LicenseText("TutorialExportDestinationChanged");
        }
        catch (Exception ex)
        {
            // Any other failure shows its message through the localized write-failure text.
            if (!_windowClosed) StatusText.Text = LicenseText("ExportWriteFailure", ex.Message);
        }
        finally
        {
            // The flag is always cleared. The button is restored and focused only if the window is
            // open and the project and revision are still current.
            _tutorialExportInProgress = false;
            if (!_windowClosed)
            {
                ExportProjectButton.IsEnabled = true;
                if (restoreExportFocus && CanContinueProjectExport(project, navigation))
                    ExportProjectButton.Focus(FocusState.Programmatic);
            }
        }
    }

    /// <summary>
    /// Disables the export button for the whole operation, which also blocks tutorial export.
    /// </summary>
    private async void ExportProjectPackageMenuItem_Click(object sender, RoutedEventArgs e)
    {
        if (_openedProject is not {} project || !ExportProjectButton.IsEnabled) return;
        try
        {
            ExportProjectButton.IsEnabled = false;
            // Saves only pending document text, stopping if that save fails. The project is then
            // resolved again, because saving can replace the opened project.
            if (HasPendingDocumentText && !await SaveSelectedStepAsync()) return;
            if (!TryGetCurrentProject(project, out project)) return;
            // Packaging freezes the project tree as well as the document text.
            // Keep the same explicit edit boundary as export rather than
            // silently saving another document.
            if (HasPendingProjectEdits(project))
            {
                // Tag edits are never saved here; they still block packaging.
                StatusText.Text = LicenseText("LibraryPackageSaveEdits");
                return;
            }
            // Packages the current project and opens the result in Explorer.
            await SaveProjectPackageAsync(project, revealInExplorer: true);
        }
        catch (OperationCanceledException) when (_lifetimeCancellation.IsCancellationRequested)
        {
        }
        catch (Exception ex)
        {
            // Cancellation during shutdown is silent; other failures show the package-failure
            // text.
            if (!_windowClosed) StatusText.Text = LicenseText("LibraryPackageFailed", ex.Message);
        }
        finally
        {
            if (!_windowClosed) ExportProjectButton.IsEnabled = true;
        }
    }

    /// <summary>
    /// Return the persisted tags while the editor still shows them unchanged;
    /// otherwise parse the editor text.
    /// </summary>
    private List<string> ReadProjectTagsEditor(OpenedProject project)
    {
        var editorValue = ProjectTagsEditor.Text;
        // Compares by joined text. With tags ["a","b"], editor text "a, b" returns the saved list
        // without parsing, while "a,b" is parsed.
        var persisted = string.Join(", ", project.Manifest.Tags);
        return editorValue == persisted
            ? project.Manifest.Tags
            : ProjectTags.ParseEditorText(editorValue);
    }

    /// <summary>
    /// Recognize unsaved document text or tag edits. Tag text that cannot be
    /// parsed counts as a pending edit.
    /// </summary>
    private bool HasPendingProjectEdits(OpenedProject project)
    {
        // Unsaved document text alone counts as a pending edit.
        if (HasPendingDocumentText) return true;
        try
        {
            // The comparison follows order, so reordering tags counts as an edit.
            return !ReadProjectTagsEditor(project).SequenceEqual(project.Manifest.Tags);
        }
        catch (InvalidDataException)
        {
            // Editor text that fails to parse counts as a pending edit, so export and packaging
            // stop instead of failing later.
            return true;
        }
    }

    /// <summary>
    /// Fixed names for the four known formats; any other value gets the localized generic text.
    /// </summary>
    private string ExportFormatName(ProjectExportFormat format) => format switch
    {
        ProjectExportFormat.Pdf => "PDF",
        ProjectExportFormat.Html => "HTML",
        ProjectExportFormat.Markdown => "Markdown",
        ProjectExportFormat.Notion => "Notion",
        _ => LicenseText("ProjectExportGenericFormat")
    };

    private static string SafeExportName(string name)
    {
        var invalid = Path.GetInvalidFileNameChars().ToHashSet();
        // Each invalid file-name character becomes '-', then whitespace is trimmed at both ends
        // and trailing dots are removed. On Windows "Intro: a/b." becomes "Intro- a-b".
        var value = new string(name.Select(character => invalid.Contains(character) ? '-' : character).ToArray()).Trim().TrimEnd('.');
        // A name that is left empty or whitespace falls back to "ValteVik".
        return string.IsNullOrWhiteSpace(value) ? "ValteVik" : value;
    }

    private bool TryGetCurrentProject(OpenedProject baseline, out OpenedProject? current)
    {
        // Matches by identity, not by reference: same manifest id, same CreatedAt, and the same
        // directory ignoring case. A reloaded object of the same project therefore still counts.
        if (_openedProject is { } currentOpenedProject
            && currentOpenedProject.Manifest.Id == baseline.Manifest.Id
            && currentOpenedProject.Manifest.CreatedAt == baseline.Manifest.CreatedAt
            && string.Equals(currentOpenedProject.ProjectDirectory, baseline.ProjectDirectory, StringComparison.OrdinalIgnoreCase))
        {
            current = currentOpenedProject;
            return true;
        }
        // current is null whenever the result is false.
        current = null;
        return false;
    }

    private void SettingsButton_Click(object sender, RoutedEventArgs e)
    {
        OpenSettingsView();
    }

    /// <summary>Open settings without reparenting this window's single visual.</summary>
    private void OpenSettingsView()
    {
        // Refuses to open while closed, already open, during capture setup, during any step,
        // document or canvas save, or while editing a recording step.
        if (_windowClosed || SettingsViewIsOpen || _captureSetupOpen || _savingStepFraming
            || _savingDocumentStep || _annotationCanvasSaving || EditingRecordingStep) return;
        // Settings is a full content view; leave video full screen first.
        if (VideoIsFullScreen && !ExitVideoFullScreen(false)) return;
        // Bumping the revision makes any running export stop at its next CanContinueProjectExport
        // check.
        _projectNavigationRevision++;
        // Remembers the focused control so CloseSettingsView can return focus to it.
        _settingsReturnFocus = RootLayout.XamlRoot is { } xamlRoot
            ? FocusManager.GetFocusedElement(xamlRoot) as Control
            : null;
        // Ends in-progress editor interactions before the panels are hidden.
        CancelProjectAnnotationText();
        CancelProjectTextHighlight();
        CancelAnnotationCanvasDrag();
        CancelDocumentOptimization();
        if (ShowingProjectVideo && ProjectPlayer.MediaPlayer is { } player)
        {
            // While a playback transition is pending, read the player's position
            // and rate before Pause() changes them.
            if (VideoPlaybackTransitionPending)
                _pendingVideoSeek = CaptureVideoPlayback(player) with { Play = false };
            player.Pause();
            ResetNativeVideoSeek();
        }
        CancelVideoTrimPlayback();
        CancelVideoClipResize();
        CancelVideoTrackMove();
        CancelVideoCaptionDrag();
        StopVideoFilmstrip();
        // Cancel any recording preview before the panels change.
        CancelRecordingPreviewLoad();
        // Controls are filled from the saved preferences on each open, so an unsaved draft from an
        // earlier visit is dropped.
        ApplyPreferencesToSettings();
        ReloadGoogleDriveConnection();
        ReloadNotionConnection();
        SettingsStorageFeedback.Visibility = Visibility.Collapsed;
        ResetSettingsStorageMeasurement(false);
        SettingsSaveFeedback.Text = LicenseText("SettingsSaveHint");
        // The search is cleared before FilterSettingsNavigation, so the navigation list starts
        // unfiltered.
        _settingsSearchComposition?.Reset();
        SettingsSearchBox.Text = string.Empty;
        LibraryPanel.Visibility = Visibility.Collapsed;
        ProjectPanel.Visibility = Visibility.Collapsed;
        // Hide the library, the project and the main content before the
        // settings panel receives focus or input.
        MainContent.Visibility = Visibility.Collapsed;
        SettingsPanel.Visibility = Visibility.Visible;
        FilterSettingsNavigation();
        RefreshCloudDiagnostics();
        // Refreshes the editor shell and video overlays for the hidden project panel.
        ApplyProjectEditorShell();
        UpdateDocumentRecordingTimeline();
        UpdatePlaybackOverlays();
        UpdatePlaybackCamera();
        // Focus the selected navigation item, or the search box when none is a control.
        (SettingsNavigationList.SelectedItem as Control ?? SettingsSearchBox).Focus(FocusState.Programmatic);
    }

    private async void CloseSettingsButton_Click(object sender, RoutedEventArgs e)
    {
        // Closes only after pending settings changes have been resolved; otherwise settings stay
        // open.
        if (!await ResolvePendingSettingsBeforeNavigationAsync()) return;

        CloseSettingsView();
    }

    private void CloseSettingsView()
    {
        // Cancels any running update install along with storage measurement, hotkey recording and
        // the connection test.
        _updateInstallCancellation?.Cancel();
        ResetSettingsStorageMeasurement(false);
        // Leaving Settings discards any pending retention review.
        ResetRetentionReview();
        EndCaptureHotkeyRecording();
        CancelCloudConnectionTest();
        _settingsSearchComposition?.Reset();
        SettingsPanel.Visibility = Visibility.Collapsed;
        // Clearing the key box on every close means ReadSettingsDraft sees it empty next time and
        // keeps the stored key.
        CloudApiKeyEditor.Password = string.Empty;
        MainContent.Visibility = Visibility.Visible;
        // Returns to the library when no project is open, otherwise to the project panel.
        if (_openedProject is null)
            LibraryPanel.Visibility = Visibility.Visible;
        else
            ProjectPanel.Visibility = Visibility.Visible;
        ApplyProjectEditorShell();
        UpdateDocumentRecordingTimeline();
        UpdatePlaybackOverlays();
        UpdatePlaybackCamera();
        // Settings can stop a playing source while its project remains active.
        // Reapply the still-open editor's timeline without restarting playback.
        UpdateVideoTimeline();
        EnsureCutPreview();
        ApplyPendingVideoSeek();
        UpdateVideoTimelineTransport();
        // Falls back to whichever settings button is visible when the remembered control is gone
        // or cannot take focus.
        if (_settingsReturnFocus?.Focus(FocusState.Programmatic) != true) (ProjectEditorSettingsButton.Visibility == Visibility.Visible ? (Control)ProjectEditorSettingsButton : SettingsButton).Focus(FocusState.Programmatic);
        _settingsReturnFocus = null;
    }

    private async void SaveSettingsButton_Click(object sender, RoutedEventArgs e)
    {
        await SaveSettingsAndOfferLanguageRestartAsync();
    }

    private ValteVik.Windows.Settings.SettingsPreferenceDraft ReadSettingsDraft(
        ExportEntitlement entitlement)
    {
        // PDF permission decides whether the PDF layout controls are read and whether PDF may
        // become the default format.
        var photoExport = ExportEntitlementPolicy.Allows(
            entitlement,
            ProjectExportFormat.Pdf);
        // Keep the saved endpoint when cloud planning is off and the editor
        // holds no usable endpoint.
        var describedExport = CloudPlanningEnabled
                              || ReadCloudTestEndpoint() is not null;
        // No selection falls back to "source"; the saved default format is the fallback for the
        // format picker.
        var selectedOutputLanguage = (OutputLanguagePicker.SelectedItem as ComboBoxItem)
            ?.Tag?.ToString() ?? "source";
        var selectedExportFormat = (DefaultExportFormatPicker.SelectedItem as ComboBoxItem)
            ?.Tag?.ToString() ?? _preferences.DefaultExportFormat;
        // Without branding permission, all five branding fields keep their saved values.
        var editBranding = ExportEntitlementPolicy.AllowsBranding(entitlement);
        var savedTimeoutSeconds = CloudTimeoutEditor.Value;
        // With cloud planning off, the timeout is taken only in the range 10 to 600. For example,
        // 30 is saved but 5 keeps the saved value.
        var hasPlanningTimeout = savedTimeoutSeconds is >= 10 and <= 600;
        // Without PDF access, keep the saved layout and never make PDF the default.
        var pdfLayoutDraft = photoExport
            ? ReadPdfLayoutControls()
            : _preferences.PdfLayout;
        // Without PDF access, a "pdf" selection reverts to the saved default format.
        if (!photoExport && selectedExportFormat == "pdf")
            selectedExportFormat = _preferences.DefaultExportFormat;

        // A copy of the saved preferences: fields not listed here keep their saved values.
        var preferencesDraft = _preferences with
        {
            Capture = ReadCaptureSettings(),
            InterfaceLanguage = DraftInterfaceLanguage,
            OpensEditorAfterCapture = SettingsOpenEditorAfterCapture.IsOn,
            ShowsNotificationIcon = SettingsNotificationIconToggle.IsOn,
            FramesByDefault = AutoFramingToggle.IsOn,
            AutomaticRedactionEnabled = AutomaticRedactionToggle.IsOn,
            FramingTightness = (int)FramingTightnessSlider.Value,
            CloudPlanningEnabled = CloudPlanningEnabled,
            AllowsCloudVisualAnalysis = CloudVisualConsentToggle.IsOn,
            CloudEndpoint = describedExport
                ? CloudEndpointEditor.Text
                : _preferences.CloudEndpoint,
            CloudModel = CloudPlanningEnabled || !string.IsNullOrWhiteSpace(CloudModelEditor.Text)
                ? CloudModelEditor.Text
                : _preferences.CloudModel,
            OutputLanguage = selectedOutputLanguage,
            PlanningTimeoutSeconds = CloudPlanningEnabled || hasPlanningTimeout
                ? (int)savedTimeoutSeconds
                : _preferences.PlanningTimeoutSeconds,
            BrandName = editBranding
                ? BrandNameEditor.Text
                : _preferences.BrandName,
            AccentHex = editBranding
                ? CurrentBrandAccent()
                : _preferences.AccentHex,
            FooterNote = editBranding
                ? FooterNoteEditor.Text
                : _preferences.FooterNote,
            IncludesWatermark = editBranding
                ? IncludesWatermarkToggle.IsOn
                : _preferences.IncludesWatermark,
            WatermarkText = editBranding
                ? WatermarkTextEditor.Text
                : _preferences.WatermarkText,
            DefaultExportFormat = selectedExportFormat,
            ImageQuality = ImageQualityPicker.SelectedIndex == 0
                ? "standard"
                : "high",
            ProjectLocation = _captureLocationDraft,
            Retention = ReadRetentionSettingsDraft(),
            PdfLayout = pdfLayoutDraft
        };
        preferencesDraft = WithCaptureHotkeyDraft(preferencesDraft);
        // The API key has three outcomes: delete if requested, keep when the box is empty or
        // whitespace, otherwise replace it with the typed text.
        var apiKeyUpdate = _deleteApiKeyRequested
            ? SecretUpdate.Delete
            : string.IsNullOrWhiteSpace(CloudApiKeyEditor.Password)
                ? SecretUpdate.Preserve
                : SecretUpdate.Replace(CloudApiKeyEditor.Password);

        return new SettingsPreferenceDraft(preferencesDraft, apiKeyUpdate);
    }

    private void InitializeFramingSettings()
    {
        FramingSettingsHeading.Text = LicenseText("FramingSettingsTitle");
        AutoFramingToggle.Header = LicenseText("FramingAuto");
        AutoFramingHint.Text = LicenseText("FramingAutoHint");
        FramingTightnessSlider.Header = LicenseText("FramingTightness");
        FramingTightnessHint.Text = LicenseText("FramingTightnessHint");
        // Each call adds another pair of handlers, so the slider state follows the toggle and the
        // value live.
        AutoFramingToggle.Toggled += (_, _) => UpdateFramingSettings();
        FramingTightnessSlider.ValueChanged += (_, _) => UpdateFramingSettings();
    }

    private void UpdateFramingSettings()
    {
        // The slider is disabled and its integer value dimmed to 0.6 opacity while auto framing is
        // off.
        FramingTightnessSlider.IsEnabled = AutoFramingToggle.IsOn;
        FramingTightnessValue.Text = ((int)FramingTightnessSlider.Value).ToString();
        FramingTightnessValue.Opacity = AutoFramingToggle.IsOn ? 1 : 0.6;
    }

    private void ApplyPreferencesToSettings()
    {
        // The flag covers the whole binding and is cleared in finally even if binding throws.
        _loadingSettingsControls = true;
        try
        {
            BindSettingsDraft();
        }
        finally
        {
            _loadingSettingsControls = false;
        }
    }

    private void BindSettingsDraft()
    {
        _captureDefaultsWereReset = false;
        ApplyCaptureSettings(_preferences.Capture);
        ApplyCaptureHotkeySettings();
        ApplyGeneralSettingsDraft(_preferences);
        UpdateLanguageRestartAction();
        ApplyIntelligenceSettingsDraft(_preferences);
        AutomaticRedactionToggle.IsOn = _preferences.AutomaticRedactionEnabled;
        ApplyBrandPreferences();
        IncludesWatermarkToggle.IsOn = _preferences.IncludesWatermark;
        WatermarkTextEditor.Text = _preferences.WatermarkText;
        DefaultExportFormatPicker.Header = LicenseText("ExportDefaultFormatTitle");
        // Each item's Tag is parsed as a format name ignoring case; a tag that is not a format
        // name throws.
        foreach (var item in DefaultExportFormatPicker.Items.OfType<ComboBoxItem>())
            item.Content = ExportFormatSummary(Enum.Parse<ProjectExportFormat>((string)item.Tag, ignoreCase: true));
        // Any other value, including "pdf", selects PDF only when that item is enabled; otherwise
        // -1 leaves no selection, and ReadSettingsDraft then keeps the saved default.
        DefaultExportFormatPicker.SelectedIndex = _preferences.DefaultExportFormat switch
        {
            "html" => 1,
            "markdown" => 2,
            "notion" => 3,
            _ when DefaultPdfFormatItem.IsEnabled => 0,
            _ => -1
        };
        ImageQualityPicker.Header = LicenseText("ExportQualityTitle");
        StandardImageQualityItem.Content = LicenseText("ExportQualityStandard");
        HighImageQualityItem.Content = LicenseText("ExportQualityHigh");
        // "standard" maps to index 0 and anything else to high; ReadSettingsDraft reverses this
        // mapping.
        ImageQualityPicker.SelectedIndex = _preferences.ImageQuality == "standard" ? 0 : 1;
        SetCaptureLocationDraft(_preferences.ProjectLocation);
        ApplyRetentionSettingsDraft(_preferences.Retention);
        SetPdfLayoutControls(_preferences.PdfLayout);
        ApplyLicensePresentation();
        RefreshDocumentOptimizationButton();
    }

    private void ApplyIntelligenceSettingsDraft(AppPreferences preferences)
    {
        AutoFramingToggle.IsOn = preferences.FramesByDefault;
        FramingTightnessSlider.Value = preferences.FramingTightness;
        UpdateFramingSettings();
        CloudVisualConsentToggle.IsOn = preferences.AllowsCloudVisualAnalysis;
        SetCloudProvider(preferences.CloudPlanningEnabled);
        CloudEndpointEditor.Text = preferences.CloudEndpoint;
        CloudModelEditor.Text = preferences.CloudModel;
        CloudTimeoutEditor.Value = preferences.PlanningTimeoutSeconds;
        // Unknown languages select index 0.
        OutputLanguagePicker.SelectedIndex = preferences.OutputLanguage switch
        {
            "zh-Hans" => 1,
            "en" => 2,
            "ja" => 3,
            _ => 0
        };
        LoadCloudCredentialStatus();
    }

    private static string FormatBytes(long bytes)
    {
        // Binary gigabytes with one decimal: 1610612736 bytes gives "1.5 GB".
        const double gigabyte = 1024d * 1024 * 1024;
        return $"{bytes / gigabyte:0.0} GB";
    }

    private static string FormatTime(double seconds)
    {
        // Negative input counts as zero. The output is total minutes, seconds and tenths: 125.37
        // gives "02:05.3", and 3725 gives "62:05.0".
        var time = TimeSpan.FromSeconds(Math.Max(0, seconds));
        return $"{(int)time.TotalMinutes:00}:{time.Seconds:00}.{time.Milliseconds / 100}";
    }
}
