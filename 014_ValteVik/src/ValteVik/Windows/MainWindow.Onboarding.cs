/*
 * Builds and runs the first-run onboarding pages of the main window. It fills each page with
 * feature cards, moves Back and Next between pages, and saves the capture mode the user picks
 * through the preferences store. It also checks camera and microphone readiness for the
 * permissions page. The fields `_showingFirstRun`, `_onboardingPage`, `_savingOnboardingMode`,
 * `_checkingOnboardingCamera` and `_onboardingReadiness` hold the state these methods share. The
 * two busy flags block navigation while a save or a camera check is running. After each await, the
 * readiness code checks that its view is still the one on screen before it writes results, and
 * `FinishOnboarding` clears that view and returns to the main content.
 */
using Microsoft.UI;
using Microsoft.UI.Windowing;
using Microsoft.UI.Input;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using ValteVik.Windows.Capture;
using ValteVik.Windows.Project;
using ValteVik.Windows.Settings;
using ValteVik.Windows.Update;
using System;
using System.IO;
using System.Net.Mail;
using System.Threading.Tasks;
using WinRT.Interop;
using ProjectTypes = ValteVik.Windows.Project;
using Windows.Graphics;
using Windows.Storage.Pickers;

namespace ValteVik.Windows;

public sealed partial class MainWindow
{
    /// <summary>
    /// Rebuilds the feature list for a page from (title key, detail key, glyph) tuples. Any page
    /// other than Welcome, Capture or Edit gets an empty array, which hides the chapter and feature
    /// list, sets the page icon to 24 instead of 14 and the badge corner radius to 12 instead of
    /// 18. The prefix is used only to form the chapter key, prefix + "Chapter".
    /// </summary>
    void ShowOnboardingFeatures(OnboardingPage page, string prefix)
    {
        // Cards from the previously shown page are removed first, so moving back and forth does
        // not stack them up.
        OnboardingFeatures.Children.Clear();
        var features = page switch
        {
            OnboardingPage.Welcome =>
            [
                ("ShowcaseWrittenGuide", "OnboardingGuideDetail", "\uE8A5"),
                ("ShowcaseVideoEditing", "OnboardingVideoDetail", "\uE714"),
                ("ShowcaseScreenshotReply", "ShowcaseScreenshotReplyDetail", "\uEB9F")
            ],
            OnboardingPage.Capture =>
            [
                ("OnboardingModeActionTitle", "OnboardingActionFeatureDetail", "\uE962"),
                ("OnboardingModeRecordingTitle", "OnboardingRecordingFeatureDetail", "\uE714"),
                ("OnboardingScreenshotFeature", "OnboardingScreenshotFeatureDetail", "\uEB9F")
            ],
            OnboardingPage.Edit =>
            [
                ("OnboardingEditFeature", "OnboardingEditFeatureDetail", "\uE8D2"),
                ("OnboardingRedactFeature", "OnboardingRedactFeatureDetail", "\uE72E"),
                ("OnboardingShareFeature", "OnboardingShareFeatureDetail", "\uE72D")
            ],
            _ => Array.Empty<(string, string, string)>()
        };
        OnboardingChapter.Visibility = features.Length == 0 ? Visibility.Collapsed : Visibility.Visible;
        OnboardingPageIcon.FontSize = features.Length == 0 ? 24 : 14;
        OnboardingChapterBadge.CornerRadius = new(features.Length == 0 ? 12 : 18);
        // An empty page also blanks the chapter text, so no stale chapter from the last page stays
        // behind the collapsed element.
        OnboardingChapter.Text = features.Length == 0 ? string.Empty : LicenseText(prefix + "Chapter");
        OnboardingFeatures.Visibility = features.Length == 0 ? Visibility.Collapsed : Visibility.Visible;
        foreach (var (titleKey, detailKey, glyph) in features)
        {
            var art = new StackPanel { Spacing = 3 };
            art.Children.Add(new TextBlock { Text = LicenseText(titleKey), FontSize = 13, TextWrapping = TextWrapping.Wrap, FontWeight = FontWeights.SemiBold });
            art.Children.Add(new TextBlock { Text = LicenseText(detailKey), FontSize = 12, TextWrapping = TextWrapping.Wrap, Opacity = .75 });
            // Each card is a two-column grid: a fixed 22-wide icon column and a star column for
            // the title and detail. The icon reuses the chapter's foreground brush.
            var card = new Grid { ColumnSpacing = 11 };
            card.ColumnDefinitions.Add(new() { Width = new(22) });
            card.ColumnDefinitions.Add(new());
            card.Children.Add(new FontIcon { Glyph = glyph, FontSize = 16, Foreground = OnboardingChapter.Foreground, VerticalAlignment = VerticalAlignment.Top });
            Grid.SetColumn(art, 1);
            card.Children.Add(art);
            OnboardingFeatures.Children.Add(card);
        }
        // Only the Edit page appends the paid note after its cards. The automation id lets UI
        // automation find it.
        if (page == OnboardingPage.Edit)
        {
            var note = new TextBlock { Text = LicenseText("OnboardingPaidNote"), FontSize = 11, Opacity = .75, TextWrapping = TextWrapping.Wrap };
            AutomationProperties.SetAutomationId(note, "OnboardingPaidNote");
            OnboardingFeatures.Children.Add(note);
        }
    }

    void OnboardingBackButton_Click(object sender, RoutedEventArgs e)
    {
        // Ignored outside first run, while a mode save or camera check is in progress, and on
        // Welcome, since stepping one below the first page would leave the page enum.
        if (!_showingFirstRun || _savingOnboardingMode || _checkingOnboardingCamera || _onboardingPage == OnboardingPage.Welcome)
        {
            return;
        }

        ShowOnboardingPage(_onboardingPage - 1);
        // When the new page has Back disabled, focus would stay on a disabled button, so it moves
        // to Next.
        if (!OnboardingBackButton.IsEnabled)
        {
            OnboardingNextButton.Focus(FocusState.Programmatic);
        }
    }

    void OnboardingNextButton_Click(object sender, RoutedEventArgs e)
    {
        // Blocked while a mode save or camera check is running, like Back.
        if (_savingOnboardingMode || _checkingOnboardingCamera)
        {
            return;
        }

        // During first run, Next steps one page forward until the Mode page. On Mode, or when the
        // panel is shown outside first run, it finishes.
        if (_showingFirstRun && _onboardingPage != OnboardingPage.Mode)
        {
            ShowOnboardingPage(_onboardingPage + 1);
            return;
        }

        FinishOnboarding();
    }

    void FinishOnboarding()
    {
        // The seen-state is recorded only for first run; reopening the panel later leaves it
        // unchanged.
        if (_showingFirstRun)
        {
            MarkOnboardingSeen();
        }
        _showingFirstRun = false;
        // Clearing the readiness view makes `ShowingRecordingReadiness` false for any check still
        // in flight, so its results are dropped.
        _onboardingReadiness = null;
        _onboardingArtwork.Clear();
        OnboardingPanel.Visibility = Visibility.Collapsed;
        // Main content stays hidden if the settings view is open. Focus then goes to the settings
        // panel's permissions button or to the project search box.
        MainContent.Visibility = SettingsViewIsOpen
            ? Visibility.Collapsed
            : Visibility.Visible;
        ApplyProjectEditorShell();
        if (SettingsPanel.Visibility == Visibility.Visible)
        {
            CheckPermissionsButton.Focus(FocusState.Programmatic);
        }
        else
        {
            ProjectSearchBox.Focus(FocusState.Programmatic);
        }
        // Started without awaiting, so onboarding closes at once while queued activated files are
        // processed.
        DrainActivatedProjectFilesAsync();
    }

    /// <summary>
    /// Adds two mutually exclusive mode cards in a grid, plus a feedback line. Checking a card
    /// saves the mode immediately.
    /// </summary>
    void ShowOnboardingModes()
    {
        var actionChoice = OnboardingModeChoice("OnboardingModeAction", "\uE962");
        var recordingChoice = OnboardingModeChoice("OnboardingModeRecording", "\uE714");
        var actionCard = OnboardingChoiceCard(actionChoice);
        var recordingCard = OnboardingChoiceCard(recordingChoice);
        var grid = new Grid { ColumnSpacing = 12, RowSpacing = 12 };
        grid.ColumnDefinitions.Add(new() { Width = new(1, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new() { Width = new(1, GridUnitType.Star) });
        grid.RowDefinitions.Add(new() { Height = GridLength.Auto });
        grid.RowDefinitions.Add(new() { Height = GridLength.Auto });
        grid.Children.Add(actionCard);
        grid.Children.Add(recordingCard);
        // Below 520 wide the grid stacks: the second column shrinks to 0 and the recording card
        // moves to row 1, column 0. For example, a width of 480 gives column spacing 0 and row
        // spacing 8, while 600 keeps the cards side by side with spacing 12.
        grid.SizeChanged += (_, _) =>
        {
            var stacked = grid.ActualWidth < 520d;
            grid.ColumnSpacing = stacked ? 0 : 12;
            grid.RowSpacing = stacked ? 8 : 12;
            grid.ColumnDefinitions[1].Width = stacked ? new(0) : new(1, GridUnitType.Star);
            grid.RowDefinitions[1].Height = stacked ? GridLength.Auto : new(1, GridUnitType.Star);
            Grid.SetColumn(actionCard, 0);
            Grid.SetRow(actionCard, 0);
            Grid.SetColumn(recordingCard, stacked ? 0 : 1);
            Grid.SetRow(recordingCard, stacked ? 1 : 0);
        };
        // Places the cards side by side until the first SizeChanged sets the real layout.
        Grid.SetColumn(recordingCard, 1);
        var feedback = new TextBlock
        {
            Visibility = Visibility.Collapsed,
            TextWrapping = TextWrapping.Wrap,
            FontSize = 12
        };
        AutomationProperties.SetLiveSetting(feedback, AutomationLiveSetting.Polite);
        OnboardingDetails.Children.Add(grid);
        OnboardingDetails.Children.Add(feedback);
        // Set while a rollback rewrites IsChecked, so the Checked events it raises do not start
        // another save.
        var synchronizing = false;
        async Task ApplySelectedModeAsync(bool recording)
        {
            // Skips the save during a rollback, while another save is running, or before settings
            // have loaded.
            if (synchronizing || _savingOnboardingMode || _settings is null)
            {
                return;
            }
            feedback.Visibility = Visibility.Collapsed;
            RecorderSettings previous = _settings;
            // Both the onboarding mode and the default mode get the chosen value in a copy of the
            // record. `previous` keeps the old values for rollback.
            RecorderSettings settings = previous with
            {
                OnboardingMode = recording ? RecorderMode.RecordingOnly : RecorderMode.ActionExport,
                DefaultMode = recording ? RecorderMode.RecordingOnly : RecorderMode.ActionExport
            };
            // Re-checking the mode already stored writes nothing.
            if (SameSettingsValues(previous, settings))
            {
                return;
            }
            // The busy flag makes Back and Next ignore clicks, and Next is greyed out until the
            // save ends.
            _savingOnboardingMode = true;
            OnboardingNextButton.IsEnabled = false;
            try
            {
                // The store's returned settings become current, and shortcuts are reapplied
                // without warning if they are unavailable.
                _settings = await _preferencesStore.SaveAsync(settings);
                await ApplyCaptureShortcutsAsync(warnIfUnavailable: false);
            }
            catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
            {
                // On an I/O or access failure, the old settings are restored and the radio buttons
                // are reset under `synchronizing` so no new save starts. The capture mode is then
                // reapplied, and the error appears inline and in the status bar. Other exception
                // types escape into the discarded task.
                _settings = previous;
                synchronizing = true;
                actionChoice.IsChecked = previous.ActionRecordingEnabled;
                recordingChoice.IsChecked = previous.RecordingOnlyMode;
                synchronizing = false;
                ApplyCaptureMode();
                feedback.Text = LicenseText("OnboardingModeSaveFailed", exception.Message);
                feedback.Visibility = Visibility.Visible;
                StatusText.Text = LicenseText("SettingsSaveFailed", exception.Message);
            }
            finally
            {
                _savingOnboardingMode = false;
                // Next is re-enabled only if the Mode page is still showing, so another page's
                // button state is left alone.
                if (_onboardingPage == OnboardingPage.Mode)
                {
                    OnboardingNextButton.IsEnabled = true;
                }
            }
        }
        // Checked fires only for the newly checked button, but the group silently unchecks the
        // other one, so both cards are restyled here.
        void ChoiceChanged(object sender, RoutedEventArgs e)
        {
            UpdateOnboardingChoiceCard(actionCard, ReferenceEquals(sender, actionChoice));
            UpdateOnboardingChoiceCard(recordingCard, ReferenceEquals(sender, recordingChoice));
            if (!synchronizing)
            {
                // Fire-and-forget; the save runs while the UI stays responsive.
                _ = ApplySelectedModeAsync(ReferenceEquals(sender, recordingChoice));
            }
        }
        // The saved mode is shown before the handlers attach, so showing it saves nothing.
        actionChoice.IsChecked = _settings?.ActionRecordingEnabled == true;
        recordingChoice.IsChecked = _settings?.RecordingOnlyMode == true;
        // Cards are styled to match the initial checked state, since no handler has run yet.
        UpdateOnboardingChoiceCard(actionCard, actionChoice.IsChecked == true);
        UpdateOnboardingChoiceCard(recordingCard, recordingChoice.IsChecked == true);
        actionChoice.Checked += ChoiceChanged;
        recordingChoice.Checked += ChoiceChanged;
    }

    /// <summary>
    /// Wraps a mode radio button in a rounded, bordered card. Its colours are set by
    /// `UpdateOnboardingChoiceCard`.
    /// </summary>
    static Border OnboardingChoiceCard(RadioButton choice) => new()
    {
        Child = choice,
        CornerRadius = new(12),
        BorderThickness = new(1)
    };

    /// <summary>
    /// Selected cards use the app's accent border and tint. Unselected cards use fixed dark
    /// colours, the background being the same one `OnboardingCard` uses.
    /// </summary>
    static void UpdateOnboardingChoiceCard(Border card, bool selected)
    {
        card.BorderBrush = selected
            ? App.AccentBrush
            : new SolidColorBrush(global::Windows.UI.Color.FromArgb(255, 60, 61, 67));
        card.Background = selected
            ? App.AccentTintBrush
            : new SolidColorBrush(global::Windows.UI.Color.FromArgb(255, 35, 37, 43));
    }

    /// <summary>
    /// Builds a radio button with icon, title and detail from the keys prefix + "Title" and prefix
    /// + "Detail". The prefix also becomes the automation id. The shared GroupName makes the two
    /// choices exclusive, and the title and detail become the accessible name and help text.
    /// </summary>
    RadioButton OnboardingModeChoice(string prefix, string glyph)
    {
        var title = LicenseText(prefix + "Title");
        var detail = LicenseText(prefix + "Detail");
        var content = new StackPanel { Spacing = 10, Margin = new(4, 6, 0, 6) };
        content.Children.Add(new FontIcon { Glyph = glyph, FontSize = 26, HorizontalAlignment = HorizontalAlignment.Left });
        content.Children.Add(new TextBlock { Text = title, TextWrapping = TextWrapping.Wrap, FontSize = 16, FontWeight = FontWeights.SemiBold });
        content.Children.Add(new TextBlock { Text = detail, TextWrapping = TextWrapping.Wrap, FontSize = 13, Opacity = .85 });
        var choice = new RadioButton
        {
            GroupName = "OnboardingCaptureMode",
            Content = content,
            MinWidth = 0,
            MinHeight = 178,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Stretch,
            VerticalContentAlignment = VerticalAlignment.Top,
            Padding = new(12)
        };
        AutomationProperties.SetAutomationId(choice, prefix);
        AutomationProperties.SetName(choice, title);
        AutomationProperties.SetHelpText(choice, detail);
        return choice;
    }

    void MarkOnboardingSeen()
    {
        // A failure to record the seen-state does not stop onboarding from finishing. It is
        // reported in the status bar only while the window is open, and only I/O and access errors
        // are caught.
        try
        {
            _firstRunStateStore.MarkIntroductionSeen();
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            if (!_windowClosed)
            {
                StatusText.Text = LicenseText("OnboardingStateSaveFailed", exception.Message);
            }
        }
    }

    /// <summary>
    /// True only when this exact view is still the current readiness view, the panel is visible on
    /// the Permissions page, and the window is open. Views from an earlier visit or a finished
    /// onboarding fail the check.
    /// </summary>
    bool ShowingRecordingReadiness(OnboardingReadinessView view)
        => !_windowClosed
           && ReferenceEquals(_onboardingReadiness, view)
           && OnboardingPanel.Visibility == Visibility.Visible
           && _onboardingPage == OnboardingPage.Permissions;

    /// <summary>
    /// Builds the Permissions page: a results panel, a recheck button, an optional camera card with
    /// a check button and an optional microphone card with a status line and a link to the privacy
    /// settings. Storing the new view replaces any earlier one, which cancels the effect of checks
    /// still running for it.
    /// </summary>
    void ShowOnboardingReadiness()
    {
        var details = new StackPanel { Spacing = 10 };
        var camera = new Button { Content = LicenseText("CaptureCameraCheck") };
        AutomationProperties.SetAutomationId(camera, "OnboardingCameraCheck");
        var check = new Button { Content = LicenseText("OnboardingRecheck") };
        AutomationProperties.SetAutomationId(check, "OnboardingRecheck");
        var status = new TextBlock { TextWrapping = TextWrapping.Wrap, FontSize = 12 };
        AutomationProperties.SetLiveSetting(status, AutomationLiveSetting.Polite);
        var privacy = new HyperlinkButton
        {
            Content = LicenseText("CaptureMicrophonePrivacySettings"),
            NavigateUri = new("ms-settings:privacy-microphone"),
            Padding = new(0, 4, 0, 4)
        };
        AutomationProperties.SetAutomationId(privacy, "OnboardingMicrophonePrivacy");
        var view = new OnboardingReadinessView(details, status, check, camera);
        _onboardingReadiness = view;
        // The camera handler captures this view, so a check started here reports only to this
        // view.
        check.Click += async (_, _) => await RecheckRecordingReadinessAsync();
        camera.Click += async (_, _) => await RunOnboardingCameraCheckAsync(view);
        OnboardingDetails.Children.Add(details);
        OnboardingDetails.Children.Add(check);
        OnboardingDetails.Children.Add(OnboardingCard(LicenseText("OnboardingOptionalDevice", LicenseText("CaptureCamera")), LicenseText("OnboardingCameraOptionalDetail"), camera));
        OnboardingDetails.Children.Add(OnboardingCard(LicenseText("OnboardingOptionalDevice", LicenseText("CaptureMicrophone")), LicenseText("OnboardingMicrophoneOptionalDetail"), status, privacy));
    }

    /// <summary>
    /// Fills the results panel first, then the status line and camera button, so the status line
    /// ends with the camera and microphone together.
    /// </summary>
    async Task RecheckRecordingReadinessAsync()
    {
        await RefreshRecordingEnvironmentAsync();
        await RefreshRecordingReadinessAsync();
    }

    async Task RefreshRecordingReadinessAsync()
    {
        OnboardingReadinessView view;
        // Takes a snapshot of the current view under the lock. Later steps compare against this
        // snapshot, not the field.
        lock (_onboardingReadinessLock)
        {
            if (_onboardingReadiness is null || !ShowingRecordingReadiness(_onboardingReadiness))
            {
                return;
            }
            view = _onboardingReadiness;
        }
        // The semaphore runs one readiness check at a time, so overlapping Recheck clicks cannot
        // interleave their writes.
        await _readinessCheckLock.WaitAsync();
        try
        {
            if (!ShowingRecordingReadiness(view))
            {
                return;
            }
            // Device detection runs off the UI thread.
            var status = await Task.Run(PrelaunchReadinessChecker.Current);
            // The setup window can be dismissed while detecting devices. Revalidate
            // before writing UI or disclosing that Camera was granted.
            lock (_onboardingReadinessLock)
            {
                if (!ShowingRecordingReadiness(view))
                {
                    return;
                }
                // Joins camera and microphone results with " · ". For example, a ready camera and
                // an unavailable microphone give the camera-ready text, then the separator, then
                // the microphone-unavailable reason. Trim removes outer whitespace from the joined
                // text.
                view.Microphone.Text = (LicenseText(status.CameraReady ? "OnboardingCameraReady" : "PermReasonCameraUnavailable")
                    + "  ·  " + LicenseText(status.MicrophoneReady ? "OnboardingMicrophoneReady" : "PermReasonMicrophoneUnavailable")).Trim();
                // The camera check button shows only when a camera device exists but is not yet
                // ready.
                view.Camera.Visibility = status.CameraDeviceAvailable && !status.CameraReady ? Visibility.Visible : Visibility.Collapsed;
            }
        }
        finally
        {
            _readinessCheckLock.Release();
        }
    }

    async Task RunOnboardingCameraCheckAsync(OnboardingReadinessView view)
    {
        // Ignored for a stale view or while a camera check is already running.
        if (!ShowingRecordingReadiness(view) || _checkingOnboardingCamera)
        {
            return;
        }
        _checkingOnboardingCamera = true;
        // Back, Next and the camera button are disabled together for the length of the check.
        OnboardingBackButton.IsEnabled = view.Camera.IsEnabled = OnboardingNextButton.IsEnabled = false;
        try
        {
            await ShowCameraCheckAsync();
        }
        catch (InvalidOperationException)
        {
            // An unavailable camera adds a card only if the page is still showing. Each failed
            // attempt appends another card.
            if (ShowingRecordingReadiness(view))
            {
                OnboardingDetails.Children.Add(OnboardingCard(LicenseText("CaptureCameraUnavailable")));
            }
        }
        finally
        {
            _checkingOnboardingCamera = false;
            // Controls are re-enabled and focused only if the page is still showing. Otherwise the
            // new page's state is left as it is.
            if (ShowingRecordingReadiness(view))
            {
                OnboardingBackButton.IsEnabled = view.Camera.IsEnabled = OnboardingNextButton.IsEnabled = true;
                view.Camera.Focus(FocusState.Programmatic);
            }
        }
    }

    /// <summary>
    /// Builds a dark rounded card with a bold caption, an optional dimmed detail line and any
    /// action elements, appended in the order given.
    /// </summary>
    static Border OnboardingCard(string caption, string? detail = null, params UIElement[] actions)
    {
        var content = new StackPanel { Spacing = 5 };
        content.Children.Add(new TextBlock { Text = caption, FontWeight = FontWeights.SemiBold, TextWrapping = TextWrapping.Wrap });
        if (detail is not null)
        {
            content.Children.Add(new TextBlock { Text = detail, TextWrapping = TextWrapping.Wrap, Opacity = .8 });
        }
        foreach (var action in actions)
        {
            content.Children.Add(action);
        }
        return new Border
        {
            Background = new SolidColorBrush(global::Windows.UI.Color.FromArgb(255, 35, 37, 43)),
            CornerRadius = new(8),
            Padding = new(14, 12, 14, 12),
            Child = content
        };
    }
}
