/*
 * Builds and runs the tutorial export options dialog for an opened project and returns the user's
 * confirmed choice. The controls are created once, and a local Render closure recomputes their
 * checked, enabled, visible and text state from a handful of captured locals: format, range,
 * quality, destination, layout, the locked format and entitlement. Every click handler changes one
 * of those locals and then calls Render. The dialog is shown in a loop. Picking a refused format
 * or the branding upgrade link closes it, runs license authorization and reopens it with the new
 * rights. While the dialog is open, a one-second timer refreshes the Google Drive connection and
 * reconciles the license.
 */
using System.Collections.Concurrent;
using System.Net.Http.Headers;
using System.Text.Json;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Windowing;
using Microsoft.UI;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Input;
using ValteVik.Contracts;
using ValteVik.Intelligence;
using ValteVik.Windows.Capture;
using ValteVik.Windows.Export;
using ValteVik.Windows.Integrations;
using ValteVik.Windows.Licensing;
using ValteVik.Windows.Project;
using ValteVik.Windows.Settings;
using ValteVik.Windows.Storage;
using ValteVik.Windows.Update;
using ValteVik.Windows.VideoCompositing;
using Windows.Foundation;
using Windows.Storage.Pickers;

namespace ValteVik.Windows;

public sealed partial class MainWindow
{
    /// <summary>
    /// Returns the confirmation with Navigated false after a confirmed export, and a null
    /// confirmation with Navigated true when the dialog closes without one or authorization fails.
    /// It returns a null confirmation with Navigated false when there is no XAML root, the project
    /// can no longer be exported, or a privacy review was requested.
    /// </summary>
    private async Task<(TutorialExportConfirmation? Value, bool Navigated)> ChooseTutorialExportAsync(
        OpenedProject project,
        ProjectExportFormat format,
        ExportEntitlement entitlement)
    {
        // The navigation revision is captured once and passed to every CanContinueProjectExport
        // check after an await, so a project switch during the dialog abandons the export.
        var navigation = _projectNavigationRevision;
        var xamlRoot = RootLayout.XamlRoot;
        if (xamlRoot is null || !CanContinueProjectExport(project, navigation))
            return (null, false);

        // selectedId is both the range analysis input and, when the selected-step range is chosen,
        // the step id placed in the confirmation.
        var selectedId = PrimaryProjectStepRow()?.Id;
        var range = ExportRangeSummary.Analyze(project.Manifest, entitlement, selectedId);
        var optionGrid = new Grid { ColumnSpacing = 8, RowSpacing = 8 };
        optionGrid.ColumnDefinitions.Add(new ColumnDefinition());
        optionGrid.ColumnDefinitions.Add(new ColumnDefinition());
        optionGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        optionGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        // Filled later by the format loop. Render walks it to sync each toggle, its Pro-only
        // detail line and its padlock.
        var formatButtons =
            new Dictionary<ProjectExportFormat, (ToggleButton Button, TextBlock Detail, FontIcon Lock)>();
        var formatSummary = new TextBlock { TextWrapping = TextWrapping.Wrap };
        // Starts from the saved preference; each preset click replaces it with
        // layout.Applying(preset).
        var layout = _preferences.PdfLayout;
        var layoutSummary = new TextBlock { TextWrapping = TextWrapping.Wrap };
        var presetGrid = new Grid { ColumnSpacing = 8 };
        var presetPanel = new StackPanel { Spacing = 8 };
        var presets = new Dictionary<PdfLayoutPreset, ToggleButton>();
        presetPanel.Children.Add(Heading("ExportPdfLayoutTitle", 10));
        presetPanel.Children.Add(presetGrid);
        presetPanel.Children.Add(layoutSummary);
        // false means the whole tutorial, true means only the selected step; the two range toggles
        // are mirrored from it in Render.
        var currentOnly = false;
        var all = SelectionButton(string.Empty, "TutorialExportAllRange");
        var selected = SelectionButton(
            LicenseText("ExportRangeSelected"),
            "TutorialExportSelectedRange");
        var rangeGrid = RangeGrid(all, selected);
        var rangeNote = new TextBlock { TextWrapping = TextWrapping.Wrap };
        AutomationProperties.SetLiveSetting(rangeNote, AutomationLiveSetting.Polite);
        // Any stored value other than "standard", including null, selects High quality.
        var imageQuality =
            _preferences.ImageQuality == "standard"
                ? ProjectImageQuality.Standard
                : ProjectImageQuality.High;
        var standard = SelectionButton(
            LicenseText("ExportQualityStandard"),
            "TutorialExportStandardQuality");
        var high = SelectionButton(LicenseText("ExportQualityHigh"), "TutorialExportHighQuality");
        var qualityGrid = RangeGrid(standard, high);
        var qualitySummary = new TextBlock { TextWrapping = TextWrapping.Wrap };
        AutomationProperties.SetLiveSetting(qualitySummary, AutomationLiveSetting.Polite);
        var privacyNote = new TextBlock { TextWrapping = TextWrapping.Wrap };
        var privacyBlocked = new TextBlock
        {
            Text = LicenseText("ExportPrivacyBlocked"),
            TextWrapping = TextWrapping.Wrap
        };
        var review = new Button { Content = LicenseText("ExportPrivacyReview"), MinHeight = 36 };
        // Reassigned by ReloadEntitlement, so the lambdas that read canBrand see the latest
        // entitlement.
        var canBrand = ExportEntitlementPolicy.AllowsBranding(entitlement);
        var organization = new TextBox
        {
            Text = _preferences.BrandName,
            PlaceholderText = LicenseText("TutorialExportBrandPlaceholder"),
            MaxLength = 512,
            IsEnabled = canBrand
        };
        AutomationProperties.SetName(organization, LicenseText("TutorialExportBrandHeading"));
        AutomationProperties.SetAutomationId(organization, "TutorialExportOrganization");
        var exportWatermark = new ToggleSwitch
        {
            Header = LicenseText("TutorialExportWatermark"),
            IsEnabled = canBrand,
            IsOn = _preferences.IncludesWatermark,
            OnContent = string.Empty,
            OffContent = string.Empty
        };
        var watermarkText = new TextBox
        {
            Text = _preferences.WatermarkText,
            PlaceholderText = LicenseText("TutorialExportWatermarkPlaceholder"),
            MaxLength = 256,
            IsEnabled = canBrand && exportWatermark.IsOn
        };
        AutomationProperties.SetName(watermarkText, LicenseText("TutorialExportWatermarkPlaceholder"));
        // Only the text box's enabled state follows the switch here; everything else waits for the
        // next Render.
        exportWatermark.Toggled += delegate
        {
            watermarkText.IsEnabled = canBrand && exportWatermark.IsOn;
        };
        var brandSection = new StackPanel { Spacing = 7 };
        brandSection.Children.Add(Heading("TutorialExportBrandHeading", 10));
        brandSection.Children.Add(organization);
        brandSection.Children.Add(exportWatermark);
        brandSection.Children.Add(new TextBlock
        {
            Text = LicenseText("TutorialExportWatermarkHint"),
            TextWrapping = TextWrapping.Wrap
        });
        brandSection.Children.Add(watermarkText);
        var upgradeBrand = new HyperlinkButton
        {
            Content = LicenseText("TutorialExportBrandUpgrade")
        };
        AutomationProperties.SetAutomationId(upgradeBrand, "TutorialExportBrandUpgrade");
        var lockedBrand = new TextBlock
        {
            Text = LicenseText("TutorialExportBrandLocked"),
            TextWrapping = TextWrapping.Wrap
        };
        brandSection.Children.Add(lockedBrand);
        brandSection.Children.Add(upgradeBrand);
        // Refreshes _driveConnection before its account email is read into driveAccount below.
        ReloadGoogleDriveConnection();
        var uploadToDrive = false;
        // Non-null while a Drive connect attempt started from this dialog is in flight. Render
        // uses it to disable the connect link, and closing the dialog cancels it.
        GoogleDriveAuthorization? exportDriveAuthorization = null;
        var destination = new StackPanel { Spacing = 8 };
        destination.Children.Add(Heading("ExportDestinationTitle", 10));
        var localFile = SelectionButton(LicenseText("DriveExportLocal"), "TutorialExportLocalFile");
        var googleDrive = SelectionButton("Google Drive", "TutorialExportGoogleDrive");
        var destinationGrid = RangeGrid(localFile, googleDrive);
        var driveAccount = new TextBlock
        {
            Text = _driveConnection.AccountEmail ?? string.Empty,
            TextWrapping = TextWrapping.Wrap
        };
        AutomationProperties.SetAutomationId(driveAccount, "TutorialExportDriveAccount");
        var driveHint = new TextBlock { TextWrapping = TextWrapping.Wrap };
        var driveConnectHint = new TextBlock
        {
            Text = LicenseText("DriveExportConnectHint"),
            TextWrapping = TextWrapping.Wrap
        };
        var driveConnect = new HyperlinkButton();
        AutomationProperties.SetAutomationId(driveConnect, "TutorialExportDriveConnect");
        var driveConnectNotice = new TextBlock { TextWrapping = TextWrapping.Wrap };
        AutomationProperties.SetLiveSetting(driveConnectNotice, AutomationLiveSetting.Polite);
        AutomationProperties.SetAutomationId(driveConnectNotice, "TutorialExportDriveNotice");
        destination.Children.Add(destinationGrid);
        destination.Children.Add(driveAccount);
        destination.Children.Add(driveHint);
        destination.Children.Add(driveConnectHint);
        destination.Children.Add(driveConnect);
        destination.Children.Add(driveConnectNotice);
        // Shown instead of destination when Notion is the format, since Notion has no local or
        // Drive choice here.
        var notionDestination = new StackPanel { Spacing = 8 };
        notionDestination.Children.Add(Heading("ExportDestinationTitle", 10));
        notionDestination.Children.Add(new TextBlock
        {
            Text = LicenseText("NotionTutorialDetail"),
            TextWrapping = TextWrapping.Wrap
        });
        var notionHint = new TextBlock
        {
            Text = LicenseText("NotionFormatHint"),
            TextWrapping = TextWrapping.Wrap
        };
        var controls = new StackPanel { Spacing = 8 };
        TextBlock Heading(string key, int size) => new TextBlock
        {
            Text = LicenseText(key),
            FontSize = size,
            TextWrapping = TextWrapping.Wrap
        };
        void AddSection(string key, params UIElement[] children)
        {
            controls.Children.Add(Heading(key, 10));
            foreach (var child in children)
                controls.Children.Add(child);
        }
        // Sections are stacked in this order; Render later collapses the ones that do not apply to
        // the current format.
        AddSection("ExportFormatTitle", optionGrid, formatSummary);
        controls.Children.Add(destination);
        controls.Children.Add(notionDestination);
        controls.Children.Add(presetPanel);
        AddSection("ExportRangeTitle", rangeGrid, rangeNote);
        AddSection("ExportPrivacyTitle", privacyNote, privacyBlocked, review);
        AddSection("ExportQualityTitle", qualityGrid, qualitySummary);
        controls.Children.Add(notionHint);
        controls.Children.Add(brandSection);
        var description = new TextBlock
        {
            Text = LicenseText("ExportTutorialDescription"),
            FontSize = 12,
            TextWrapping = TextWrapping.Wrap
        };
        AutomationProperties.SetAutomationId(description, "TutorialExportDescription");
        var content = new Grid { RowSpacing = 12 };
        content.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        content.RowDefinitions.Add(new RowDefinition());
        var scroll = new ScrollViewer { Content = controls };
        AutomationProperties.SetAutomationId(scroll, "TutorialExportScroll");
        content.Children.Add(description);
        Grid.SetRow(scroll, 1);
        content.Children.Add(scroll);
        // The dialog width is clamped to 220–480. A 400-wide root gives 352, a 1000-wide root
        // gives 480, and a 200-wide root gives 220.
        var dialog = new ContentDialog
        {
            XamlRoot = xamlRoot,
            Title = LicenseText("ExportTutorialTitle"),
            PrimaryButtonText = LicenseText("ExportAction"),
            CloseButtonText = LicenseText("LicenseCancel"),
            DefaultButton = ContentDialogButton.Primary,
            Content = content,
            Resources = { ["ContentDialogMaxWidth"] = Math.Min(480.0, Math.Max(220.0, xamlRoot.Size.Width - 48.0)) }
        };
        AutomationProperties.SetAutomationId(dialog, "TutorialExportOptionsDialog");
        // Holds a format the user clicked but the entitlement refuses. It blocks the primary
        // button and, once the dialog closes, triggers authorization for that format.
        ProjectExportFormat? lockedFormat = null;
        // Set by the branding upgrade link; makes the show loop run branding authorization after
        // close.
        var upgradeRequested = false;
        RedactionReviewTarget? reviewTarget = null;
        // True only between Opened and close; the timer and the upgrade link check it before
        // acting on the dialog.
        var dialogActive = false;
        var accessTimer = DispatcherQueue.CreateTimer();
        accessTimer.Interval = TimeSpan.FromSeconds(1);
        // The account email shown at the last Render, compared by the timer to detect an account
        // change.
        string? displayedDriveAccount = null;
        TutorialExportConfirmation? confirmation = null;
        // Recomputes the whole dialog from the captured state. It is safe to call repeatedly and
        // is called after every state change, including toggles whose IsChecked was flipped by the
        // click itself.
        void Render()
        {
            foreach (var entry in formatButtons)
            {
                var allowed = ExportEntitlementPolicy.Allows(entitlement, entry.Key);
                var parts = entry.Value;
                var buttonWasChecked = parts.Button.IsChecked is true;
                var buttonHadFocus = parts.Button.FocusState != FocusState.Unfocused;
                // A toggle stays checked only for the current format, and only if nothing is
                // locked or that format is allowed. With format Pdf and Html locked, Pdf stays
                // checked and the Html toggle the user clicked is unchecked again.
                parts.Button.IsChecked = format == entry.Key && (lockedFormat is null || allowed);
                // When a refused toggle the user was focused on loses its check, focus moves to
                // the current format's toggle so keyboard focus stays on a checked option.
                if (!allowed && buttonWasChecked && parts.Button.IsChecked is false &&
                    buttonHadFocus)
                    formatButtons[format].Button.Focus(FocusState.Programmatic);
                parts.Lock.Visibility = allowed ? Visibility.Collapsed : Visibility.Visible;
                parts.Detail.Visibility = allowed ? Visibility.Collapsed : Visibility.Visible;
            }
            formatSummary.Text = format == ProjectExportFormat.Notion
                ? LicenseText("NotionSummary")
                : LicenseText("ExportFormatSummary", ExportFormatName(format));
            var usesPages = format is ProjectExportFormat.Pdf or ProjectExportFormat.Word;
            var usesNotionLayout = format == ProjectExportFormat.Notion;
            // When the format or the Drive service cannot take an upload, uploadToDrive is
            // cleared, so switching format falls back to a local file.
            var canSend = ProjectExportContract.GoogleDriveAvailable(format) &&
                _googleDrive.IsAvailable;
            if (!canSend)
                uploadToDrive = false;
            all.IsChecked = !currentOnly;
            selected.IsChecked = currentOnly;
            // The selected-step range needs an available selected step and a page-based or Notion
            // format; other formats export all steps.
            selected.IsEnabled = range.SelectedStepIsAvailable &&
                (usesPages || usesNotionLayout);
            AutomationProperties.SetName(selected, LicenseText(
                "ExportRangeSelected",
                range.SelectedStep?.Title ?? LicenseText("ExportRangeChoose")));
            ToolTipService.SetToolTip(selected, selected.IsEnabled
                ? AutomationProperties.GetName(selected)
                : LicenseText(usesPages || usesNotionLayout
                    ? "ExportRangeChoose"
                    : "ExportRangeAllOnly"));
            var imageSingleStep = ProjectExportContract.IsSingleStepImageFormat(format);
            // Page formats report counts. With 8 steps included and 2 omitted, ExportRangeLimited
            // gets 8 and 10; with none omitted, ExportRangeAll is used.
            rangeNote.Text = imageSingleStep ? LicenseText("ExportRangeImageAll") :
                usesPages ? LicenseText(range.OmittedCaptureSteps == 0 ? "ExportRangeAll" :
                    "ExportRangeLimited", range.IncludedCaptureSteps, range.IncludedCaptureSteps + range.OmittedCaptureSteps) :
                usesNotionLayout ? LicenseText("NotionUsesPageRange") :
                LicenseText("ExportRangeVideo");
            localFile.IsChecked = !uploadToDrive;
            googleDrive.IsChecked = uploadToDrive && canSend;
            googleDrive.IsEnabled = canSend;
            destination.Visibility = usesNotionLayout ? Visibility.Collapsed : Visibility.Visible;
            notionDestination.Visibility = usesNotionLayout ? Visibility.Visible : Visibility.Collapsed;
            presetPanel.Visibility = usesPages && ExportEntitlementPolicy.AllowsBranding(entitlement) ?
                Visibility.Visible : Visibility.Collapsed;
            // The ready note counts pending reviews within the chosen range. The blocked note
            // always uses the count for the true argument, whatever range is chosen.
            privacyNote.Text = LicenseText("ExportPrivacyReady", range.PendingReviewCount(currentOnly));
            privacyBlocked.Visibility = range.PendingReviewCount(true) == 0 ?
                Visibility.Collapsed : Visibility.Visible;
            review.Visibility = range.PendingReviewCount(currentOnly) > 0 && (usesPages || usesNotionLayout) ?
                Visibility.Visible : Visibility.Collapsed;
            qualitySummary.Text = imageQuality == ProjectImageQuality.High ?
                LicenseText("ExportQualityHighSummary") :
                LicenseText("ExportQualityStandardSummary");
            standard.IsChecked = imageQuality == ProjectImageQuality.Standard;
            high.IsChecked = imageQuality == ProjectImageQuality.High;
            // The export counts as branded when the watermark switch is on or any non-blank
            // watermark text is typed, even with the switch off.
            var employerFacing = exportWatermark.IsOn ||
                !string.IsNullOrWhiteSpace(watermarkText.Text);
            exportWatermark.IsEnabled = canBrand;
            watermarkText.IsEnabled = canBrand && exportWatermark.IsOn;
            brandSection.Visibility = Visibility.Visible;
            lockedBrand.Visibility = canBrand ? Visibility.Collapsed : Visibility.Visible;
            upgradeBrand.Visibility = canBrand ? Visibility.Collapsed : Visibility.Visible;
            // A Drive message key is only looked up when uploading to Drive is chosen.
            var issue = uploadToDrive
                ? _driveConnection.ExportTutorialMessageKey()
                : null;
            driveConnectHint.Visibility = issue is null && !_driveConnection.Connected
                ? Visibility.Visible
                : Visibility.Collapsed;
            // With no other message and no connection, the connect notice is shown instead of the
            // upload hint.
            if (issue is null && !_driveConnection.Connected)
                issue = "DriveNoticeConnect";
            driveHint.Visibility = issue is null ? Visibility.Visible : Visibility.Collapsed;
            // One included step uses the singular text; any other count, including zero, uses
            // ExportDriveCount with the count.
            if (issue is null)
                driveHint.Text = range.IncludedCaptureSteps == 1
                    ? LicenseText("ExportDriveOne", _driveConnection.AccountEmail)
                    : LicenseText("ExportDriveCount", range.IncludedCaptureSteps, _driveConnection.AccountEmail);
            driveConnect.IsEnabled = exportDriveAuthorization is null;
            displayedDriveAccount = _driveConnection.AccountEmail;
            // The notice text is cleared when there is no message, and otherwise assigned only
            // when its current text differs.
            if (issue is null || driveConnectNotice.Text != LicenseText(issue))
                driveConnectNotice.Text = issue is null ? string.Empty : LicenseText(issue);
            // Export needs no locked format, an exportable range, no branding without branding
            // rights, and a usable Drive target when uploading. For example, a watermark switched
            // on under an entitlement without branding disables it.
            dialog.IsPrimaryButtonEnabled = lockedFormat is null &&
                range.CanExport(currentOnly) &&
                !(employerFacing && !canBrand) &&
                (!uploadToDrive || canSend);
        }
        // Re-reads the entitlement after authorization and recomputes canBrand before redrawing.
        void ReloadEntitlement()
        {
            entitlement = CurrentExportEntitlement();
            canBrand = ExportEntitlementPolicy.AllowsBranding(entitlement);
            Render();
        }
        localFile.Click += delegate { uploadToDrive = false; Render(); };
        googleDrive.Click += delegate { uploadToDrive = true; Render(); };
        // Each click creates its own authorization object and stores it. Only the attempt that is
        // still current when it finishes enables upload or clears the field.
        driveConnect.Click += async (_, _) =>
        {
            var authorization = new GoogleDriveAuthorization();
            exportDriveAuthorization = authorization;
            try
            {
                Render();
                await ConnectGoogleDriveAsync(authorization.Token);
                // A connect attempt that was superseded or no longer matches the current
                // authorization leaves the destination unchanged.
                if (!IsCurrentGoogleDriveAuthorization(authorization))
                    return;
                uploadToDrive = true;
            }
            finally
            {
                // A newer attempt started meanwhile keeps its own field value, so only the owning
                // attempt resets it and redraws.
                if (exportDriveAuthorization == authorization)
                {
                    exportDriveAuthorization = null;
                    Render();
                }
                // A running timer means the dialog is still open, so the connection state is
                // refreshed for the next Render.
                if (accessTimer.IsRunning)
                    ReloadGoogleDriveConnection();
            }
        };
        // Closing the dialog from here lets the show loop run branding authorization, because
        // upgradeRequested is set.
        upgradeBrand.Click += delegate
        {
            upgradeRequested = true;
            if (dialogActive)
                dialog.Hide();
        };
        // Each preset gets its own column. presets.Count before the Add gives the column index 0,
        // 1, 2 and so on.
        foreach (var preset in Enum.GetValues<PdfLayoutPreset>())
        {
            presetGrid.ColumnDefinitions.Add(new ColumnDefinition());
            var button = new ToggleButton
            {
                Content = new TextBlock { Text = LicenseText(PdfPresetName(preset)), TextWrapping = TextWrapping.Wrap },
                MinHeight = 36,
                HorizontalAlignment = HorizontalAlignment.Stretch
            };
            ToolTipService.SetToolTip(button, LicenseText(PdfPresetSummary(preset)));
            Grid.SetColumn(button, presets.Count);
            presetGrid.Children.Add(button);
            presets.Add(preset, button);
            button.Click += delegate { layout = layout.Applying(preset); Render(); };
        }
        // Four toggles are laid out two per row: Pdf at row 0 column 0, Markdown at row 0 column
        // 1, Notion at row 1 column 0, Html at row 1 column 1.
        var orderedOptions = new[] { ProjectExportFormat.Pdf, ProjectExportFormat.Markdown, ProjectExportFormat.Notion, ProjectExportFormat.Html };
        foreach (var option in orderedOptions)
        {
            var detail = new TextBlock
            {
                Text = LicenseText("ExportProOnly"),
                FontSize = 10,
                TextWrapping = TextWrapping.Wrap
            };
            var padlock = new FontIcon
            {
                Glyph = "\uE72E",
                FontSize = 10
            };
            var optionContent = new Grid { ColumnSpacing = 8 };
            optionContent.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            optionContent.ColumnDefinitions.Add(new ColumnDefinition());
            optionContent.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            optionContent.Children.Add(new FontIcon
            {
                Glyph = ExportFormatGlyph(option),
                FontSize = 14
            });
            var text = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
            text.Children.Add(new TextBlock
            {
                Text = ExportFormatName(option),
                FontSize = 13,
                TextWrapping = TextWrapping.Wrap
            });
            text.Children.Add(detail);
            Grid.SetColumn(text, 1);
            optionContent.Children.Add(text);
            Grid.SetColumn(padlock, 2);
            optionContent.Children.Add(padlock);
            var optionButton = new ToggleButton
            {
                Content = optionContent,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                HorizontalContentAlignment = HorizontalAlignment.Stretch,
                MinHeight = 46
            };
            AutomationProperties.SetAutomationId(optionButton, $"TutorialExportFormat{option}");
            // The count of toggles already added gives the position. The third toggle (count 2)
            // lands at row 1, column 0.
            Grid.SetRow(optionButton, formatButtons.Count / 2);
            Grid.SetColumn(optionButton, formatButtons.Count % 2);
            optionGrid.Children.Add(optionButton);
            formatButtons.Add(option, (optionButton, detail, padlock));
            // A format the entitlement refuses is locked instead of chosen. A format it allows is
            // chosen and clears any lock. Every click re-renders, which resets the IsChecked state
            // the toggle flipped.
            optionButton.Click += delegate
            {
                if (!ExportEntitlementPolicy.Allows(entitlement, option))
                {
                    lockedFormat = option;
                }
                else if (lockedFormat is null)
                {
                    format = option;
                }
                else
                {
                    lockedFormat = null;
                    upgradeRequested = false;
                    format = option;
                    // Leaving a locked state may change Drive availability for the new format, so
                    // the connection is reloaded before Render.
                    ReloadGoogleDriveConnection();
                }
                Render();
            };
        }
        all.Click += delegate { currentOnly = false; Render(); };
        selected.Click += delegate { currentOnly = true; Render(); };
        standard.Click += delegate { imageQuality = ProjectImageQuality.Standard; Render(); };
        high.Click += delegate { imageQuality = ProjectImageQuality.High; Render(); };
        // Picks the first pending review in the chosen range and closes; after the loop, the
        // method focuses that review instead of exporting.
        review.Click += delegate { reviewTarget = range.FirstPendingReview(currentOnly); dialog.Hide(); };
        // State is checked again here because the watermark text can change without a Render. If
        // any check fails, Render runs and no confirmation is built.
        dialog.PrimaryButtonClick += delegate
        {
            if (lockedFormat is not null || (exportWatermark.IsOn &&
                string.IsNullOrWhiteSpace(watermarkText.Text)) ||
                !range.CanExport(currentOnly))
            {
                Render();
                return;
            }
            // The step id is included only for the selected-step range, the Drive account only
            // when uploading, and the watermark text only when the switch is on.
            confirmation = new TutorialExportConfirmation(project, new TutorialExportChoice(
                format,
                imageQuality,
                currentOnly ? selectedId : null,
                layout,
                uploadToDrive ? _driveUploadAccount : null,
                new DocumentExportBrand(
                    organization.Text, exportWatermark.IsOn,
                    exportWatermark.IsOn ? watermarkText.Text : string.Empty)), entitlement);
            dialog.Hide();
        };
        dialog.SecondaryButtonClick += delegate
        {
            lockedFormat = null;
        };
        // Runs every second while the dialog is open, so a license or Drive change made elsewhere
        // shows up without reopening.
        accessTimer.Tick += async (_, _) =>
        {
            if (!dialogActive)
                return;
            ReloadGoogleDriveConnection();
            // A null email and an empty email are treated as the same account.
            var changed = (_driveConnection.AccountEmail ?? string.Empty) !=
                (displayedDriveAccount ?? string.Empty);
            if (GoogleDriveMessageChanged() || changed)
                Render();
            if (!CanContinueProjectExport(project, navigation))
                return;

            // The locked format is captured before the await. With no lock, the reconcile checks
            // branding rights instead of a format.
            var requested = lockedFormat;
            var initialAccess = entitlement;
            var hasLatest = await ReconcileLicenseAsync(
                requested is null
                    ? LicenseText("ExportProRequired", LicenseText("TutorialExportBrandLocked"))
                    : LicenseText("ExportProRequired", ExportFormatName(requested.Value)),
                access => requested is null ?
                    ExportEntitlementPolicy.AllowsBranding(access) :
                    ExportEntitlementPolicy.Allows(access, requested.Value));
            if (!CanContinueProjectExport(project, navigation))
                return;
            // Without a confirmed latest license, only the view is refreshed and the entitlement
            // is left as it was.
            if (!hasLatest)
            {
                Render();
                return;
            }
            // If the entitlement is unchanged, there is nothing to apply.
            if (CurrentExportEntitlement() == initialAccess)
                return;

            var access = CurrentExportEntitlement();
            entitlement = access;
            ReloadGoogleDriveConnection();
            // The requested right is adopted only when the new entitlement grants it and also
            // allows Pdf; otherwise the lock stays and Render shows the new limits.
            if ((requested is null
                    ? ExportEntitlementPolicy.AllowsBranding(access)
                    : ExportEntitlementPolicy.Allows(access, requested.Value)) &&
                ExportEntitlementPolicy.Allows(access, ProjectExportFormat.Pdf))
            {
                format = requested ?? format;
                lockedFormat = null;
                upgradeRequested = false;
            }
            Render();
        };
        // Starts the timer and moves keyboard focus to the range toggle whose content text
        // contains "Selected" or "All", matching currentOnly.
        dialog.Opened += delegate
        {
            dialogActive = true;
            accessTimer.Start();
            if (PrimaryProjectStepRow() is not null)
                dialog.FindDescendants().OfType<ToggleButton>()
                    .FirstOrDefault(control => control.Content is not null &&
                        (control.Content.ToString() ?? string.Empty)
                            .Contains(currentOnly ? "Selected" : "All",
                                StringComparison.OrdinalIgnoreCase))?
                    .Focus(FocusState.Keyboard);
        };
        // Each pass redraws and shows the dialog. A new pass starts only after a successful
        // upgrade for a locked format or for branding.
        while (true)
        {
            Render();
            try
            {
                await ShowScrollableDialogAsync(dialog, scroll, 500.0, 205.0, null);
            }
            finally
            {
                // Runs even if showing the dialog throws: it stops the timer and cancels any
                // pending Drive connect so no callback acts on a closed dialog.
                dialogActive = false;
                accessTimer.Stop();
                exportDriveAuthorization?.Cancel();
            }
            if (!CanContinueProjectExport(project, navigation))
                return (null, false);
            // A normal close (export, cancel or review) needs no authorization and leaves the
            // loop.
            if (!upgradeRequested && lockedFormat is null)
                break;

            var requested = lockedFormat;
            var message = requested is null
                ? LicenseText("TutorialExportBrandLocked")
                : LicenseText("ExportProRequired", ExportFormatName(requested.Value));
            // Authorization uses the same right the user asked for: the locked format, or branding
            // when nothing is locked.
            if (await AuthorizeProjectExportAsync(
                    project, navigation, message, access => requested is null ?
                    ExportEntitlementPolicy.AllowsBranding(access) :
                    ExportEntitlementPolicy.Allows(access, requested.Value)) is null)
                return (null, true);

            // Even after authorization, the refreshed entitlement must grant the right, or the
            // method gives up with Navigated true.
            ReloadEntitlement();
            if (!(requested is null
                ? canBrand
                : ExportEntitlementPolicy.Allows(entitlement, requested.Value)))
                return (null, true);

            // The granted format becomes current and the lock is cleared, so the reopened dialog
            // starts from the upgraded state.
            format = requested ?? format;
            lockedFormat = null;
            upgradeRequested = false;
            ReloadGoogleDriveConnection();
        }
        // A review request ends the export and focuses the review on the project, if it is still
        // the current one.
        if (reviewTarget is { } target)
        {
            if (TryGetCurrentProject(project, out var localProject))
                FocusPrivacyReview(localProject, target);
            return (null, false);
        }
        // Navigated is true exactly when no confirmation was built.
        return (confirmation, confirmation is null);
    }
}
