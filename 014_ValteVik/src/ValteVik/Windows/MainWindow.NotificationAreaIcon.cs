/*
 * Runs the main window's notification-area icon, its Notion settings panel and its onboarding
 * pages. The icon is created lazily from an embedded image. Its state, tooltip and menu are all
 * derived from the recording session phase. Menu clicks come back through callbacks that are
 * queued onto the UI thread before any command runs. Hiding the window to the notification area is
 * allowed only while the icon is registered. If the icon is lost, the window is shown again.
 * Nearly every entry point returns early once _windowClosed is set, so no control is touched after
 * the window closes.
 */
using Microsoft.UI.Text;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Shapes;
using ValteVik.Contracts;
using ValteVik.Intelligence;
using ValteVik.Windows.Capture;
using ValteVik.Windows.Export;
using ValteVik.Windows.Integrations;
using ValteVik.Windows.Licensing;
using ValteVik.Windows.Project;
using ValteVik.Windows.RegionPicker;
using ValteVik.Windows.Services;
using ValteVik.Windows.Settings;
using ValteVik.Windows.Storage;
using ValteVik.Windows.Update;
using ValteVik.Windows.VideoCompositing;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Windows.System;
using Windows.UI;

namespace ValteVik.Windows;

public sealed partial class MainWindow : Window
{
	/// <summary>
	/// An Idle session that still has an active session ID counts as Finishing. For example, Idle
	/// with _activeSessionID "a" gives Finishing, while Idle with null gives Idle. This keeps the
	/// icon and menu showing progress until the session ID is cleared.
	/// </summary>
	private DesktopCaptureMenuPhase NotificationPhase
		=> _recordingState.Phase switch
		{
			RecordingSessionPhase.Idle
				when _activeSessionID is not null => DesktopCaptureMenuPhase.Finishing,
			RecordingSessionPhase.Preparing or RecordingSessionPhase.Starting =>
				DesktopCaptureMenuPhase.Starting,
			RecordingSessionPhase.Recording => DesktopCaptureMenuPhase.Recording,
			RecordingSessionPhase.Paused => DesktopCaptureMenuPhase.Paused,
			RecordingSessionPhase.Finishing => DesktopCaptureMenuPhase.Finishing,
			_ => DesktopCaptureMenuPhase.Idle
		};

	/// <summary>
	/// This is safe to call repeatedly: the icon is created only while the preference is on and no
	/// icon exists yet. Every call then pushes the current state and tooltip and refreshes the
	/// settings warning.
	/// </summary>
	private void RefreshNotificationIcon()
	{
		if (_windowClosed)
			return;

		if (_preferences.ShowsNotificationIcon && _notificationIcon is null)
		{
			// Only IO, argument and external errors are caught. In those cases _notificationIcon
			// stays null, so a later refresh tries creation again.
			try
			{
				using Stream? artworkStream = typeof(MainWindow).Assembly
					.GetManifestResourceStream("ValteVik.NotificationArtwork.png");
				// A missing resource leaves no icon. NotificationAvailabilityChanged then reports
				// the icon as unavailable while the preference is on.
				if (artworkStream is not null)
				{
					// Every callback is queued with DispatcherQueue.TryEnqueue, so commands,
					// window showing and availability updates run on the UI thread. The int
					// command is cast back to DesktopCaptureMenuCommand, which mirrors the (int)
					// cast in ReadNotificationMenu. The using disposes the stream when the try
					// block ends.
					_notificationIcon = new CaptureNotificationIcon(_windowHandle, artworkStream,
						ReadNotificationMenu,
						(command, foreground) => DispatcherQueue.TryEnqueue(
							() => _ = InvokeNotificationCommandAsync(
								(DesktopCaptureMenuCommand)command, foreground)),
						() => DispatcherQueue.TryEnqueue(ShowMainWindow),
						_ => DispatcherQueue.TryEnqueue(NotificationAvailabilityChanged));
				}
			}
			catch (Exception error) when (error is IOException or ArgumentException or ExternalException)
			{
				System.Diagnostics.Trace.TraceWarning(
					"Notification icon setup failed ({0}).", error.GetType().Name);
			}
		}

		DesktopCaptureMenuPhase phase = NotificationPhase;
		// Starting and Finishing share the Progress icon. Idle and any other phase fall back to
		// Idle.
		NotificationIconState iconState = phase switch
		{
			DesktopCaptureMenuPhase.Recording => NotificationIconState.Recording,
			DesktopCaptureMenuPhase.Paused => NotificationIconState.Paused,
			DesktopCaptureMenuPhase.Starting or DesktopCaptureMenuPhase.Finishing =>
				NotificationIconState.Progress,
			_ => NotificationIconState.Idle
		};
		// An idle phase shows the plain name. Any other phase adds the localized status, for
		// example the capturing text with the captured step count.
		string tooltip = phase == DesktopCaptureMenuPhase.Idle
			? "ValteVik"
			: "ValteVik · " + NotificationStatus(phase);
		// If creation failed or is turned off, no update is sent, but the availability check below
		// still runs.
		_notificationIcon?.Update(
			_preferences.ShowsNotificationIcon,
			iconState,
			tooltip);
		NotificationAvailabilityChanged();
	}

	private void NotificationAvailabilityChanged()
	{
		if (_windowClosed)
			return;

		// The property pattern is also true when _notificationIcon is null, so a missing icon
		// counts as unavailable.
		bool iconIsUnavailable = _preferences.ShowsNotificationIcon
			&& _notificationIcon is not { IsRegistered: true };
		SettingsNotificationFeedback.Text = iconIsUnavailable
			? LicenseText("SettingsNotificationUnavailable")
			: string.Empty;
		SettingsNotificationFeedback.Visibility = iconIsUnavailable
			? Visibility.Visible
			: Visibility.Collapsed;

		// A window hidden to the notification area is brought back when the icon is gone, so it
		// cannot be left with no visible way back.
		if (_hiddenInNotificationArea && _notificationIcon?.IsRegistered != true)
			ShowMainWindow();
	}

	/// <summary>
	/// Recording and Paused share one format: a state word plus the captured step count, which is 0
	/// when there are no current steps.
	/// </summary>
	private string NotificationStatus(DesktopCaptureMenuPhase phase)
		=> phase switch
		{
			DesktopCaptureMenuPhase.Recording or DesktopCaptureMenuPhase.Paused =>
				LicenseText("NotificationCaptureStatus",
					LicenseText(phase == DesktopCaptureMenuPhase.Paused
						? "NotificationPaused"
						: "NotificationCapturing"),
					_currentRecordingSteps?.CapturedCount ?? 0),
			DesktopCaptureMenuPhase.Starting => LicenseText("CaptureStarting"),
			DesktopCaptureMenuPhase.Finishing => LicenseText("CaptureFinishingState"),
			_ => "ValteVik"
		};

	private IReadOnlyList<NotificationMenuItem> ReadNotificationMenu() {
		// The phase is read once, so the menu entries and their labels agree even if the session
		// changes during the build.
		DesktopCaptureMenuPhase phase = NotificationPhase;
		return DesktopCaptureMenu.Build(phase,
			CanOpenCaptureSetup(fromNotificationArea: true), CanTakeScreenshot() && !_captureSetupOpen,
			_preferences.UsesGlobalScreenshotShortcut, _currentRecordingSteps?.CanUndo == true,
			_captureStepEditBusy || _changingRecordingPause, !_applicationExitInProgress)
			.Select(entry => entry.Command == DesktopCaptureMenuCommand.Separator
				? NotificationMenuItem.Separator
				: new NotificationMenuItem((int)entry.Command,
					NotificationMenuLabel(entry.Command, phase), entry.Enabled))
			.ToArray();
	}

	/// <summary>
	/// Unknown commands get an empty label. The scrolling screenshot label is wrapped in the
	/// pro-feature text when CanCaptureScrollingScreenshot returns false.
	/// </summary>
	private string NotificationMenuLabel(DesktopCaptureMenuCommand command,
		DesktopCaptureMenuPhase phase)
		=> command switch
		{
			DesktopCaptureMenuCommand.Status => NotificationStatus(phase),
			DesktopCaptureMenuCommand.NewCapture => LicenseText("NotificationNewCapture"),
			DesktopCaptureMenuCommand.QuickScreenshot =>
				NotificationWithHotkey("CaptureHotkeyQuickScreenshot",
					CaptureHotkeyAction.QuickScreenshot),
			DesktopCaptureMenuCommand.ScrollingScreenshot =>
				CanCaptureScrollingScreenshot()
					? LicenseText("ScreenshotScrollTitle")
					: LicenseText("ScreenshotProFeature",
						LicenseText("ScreenshotScrollTitle")),
			DesktopCaptureMenuCommand.StartNow =>
				NotificationWithHotkey("NotificationStartNow", CaptureHotkeyAction.ToggleCapture),
			DesktopCaptureMenuCommand.ManualScreenshot =>
				NotificationWithHotkey("CaptureHotkeyManualShot", CaptureHotkeyAction.ManualShot),
			DesktopCaptureMenuCommand.Undo =>
				NotificationWithHotkey("CaptureUndoAction", CaptureHotkeyAction.UndoLastStep),
			DesktopCaptureMenuCommand.PauseResume =>
				NotificationWithHotkey(phase == DesktopCaptureMenuPhase.Paused
					? "CaptureResumeAction" : "CapturePauseAction",
					CaptureHotkeyAction.TogglePause),
			DesktopCaptureMenuCommand.Finish =>
				NotificationWithHotkey("CaptureFinishAction", CaptureHotkeyAction.ToggleCapture),
			DesktopCaptureMenuCommand.OpenWindow => LicenseText("NotificationOpenWindow"),
			DesktopCaptureMenuCommand.Quit => LicenseText("NotificationQuit"),
			_ => string.Empty
		};

	/// <summary>
	/// The shortcut is appended after a tab only when it is in the set of active hotkey keys, so
	/// the menu never shows a shortcut that is not active. The set is read with Volatile.Read so
	/// the latest published set is seen.
	/// </summary>
	private string NotificationWithHotkey(string key, CaptureHotkeyAction action)
	{
		string title = LicenseText(key);
		ScreenshotShortcut shortcut = _preferences.DesktopHotkeys
			.Resolve(_preferences.QuickScreenshotShortcut)[action];
		return Volatile.Read(ref _activeCaptureHotkeyKeys).Contains(shortcut)
			? $"{title}\t{shortcut.Display}" : title;
	}

	private async Task InvokeNotificationCommandAsync(
		DesktopCaptureMenuCommand command, ForegroundCaptureWindow foreground)
	{
		// The command is dropped once the window is closed or the application is exiting. Commands
		// with no case, such as Status, do nothing.
		if (_windowClosed || _applicationExitInProgress) return;
		switch (command)
		{
			case DesktopCaptureMenuCommand.NewCapture:
				// The main window is shown before the capture setup opens.
				ShowMainWindow();
				await ShowCaptureSetupAsync(fromNotificationArea: true);
				break;
			case DesktopCaptureMenuCommand.QuickScreenshot:
			case DesktopCaptureMenuCommand.ScrollingScreenshot:
				// One call serves both screenshot commands, and the flag selects scrolling
				// capture.
				await CaptureScreenshotReplyAsync(
					command == DesktopCaptureMenuCommand.ScrollingScreenshot);
				break;
			case DesktopCaptureMenuCommand.StartNow:
				// This passes on the foreground value that the icon supplied with the command.
				await StartCaptureFromHotkeyAsync(foreground);
				break;
			case DesktopCaptureMenuCommand.ManualScreenshot:
				await CaptureManualScreenshotAsync();
				break;
			case DesktopCaptureMenuCommand.Undo:
				UndoLastCapturedStep();
				break;
			case DesktopCaptureMenuCommand.PauseResume:
				ToggleRecordingPause();
				break;
			case DesktopCaptureMenuCommand.Finish:
				await StopRecordingAsync(false);
				break;
			case DesktopCaptureMenuCommand.OpenWindow:
				ShowMainWindow();
				break;
			case DesktopCaptureMenuCommand.Quit:
				await RequestApplicationExitAsync();
				break;
		}
	}

	/// <summary>
	/// Nothing happens after close or while the screenshot picker is open. The hidden flag is
	/// cleared first, then the window is shown, restored if minimized, and activated.
	/// </summary>
	internal void ShowMainWindow()
	{
		if (_windowClosed || _screenshotPickerOpen)
			return;
		_hiddenInNotificationArea = false;
		if (!AppWindow.IsVisible)
			AppWindow.Show();
		if (AppWindow.Presenter is OverlappedPresenter presenter &&
			presenter.State == OverlappedPresenterState.Minimized)
			presenter.Restore();
		Activate();
	}

	/// <summary>
	/// Both a registered icon and the preference are required, so the window is never hidden
	/// without an icon to bring it back.
	/// </summary>
	private bool CanHideInNotificationArea
		=> _notificationIcon?.IsRegistered == true && _preferences.ShowsNotificationIcon;

	/// <summary>
	/// This returns false when hiding is not allowed or AppWindow.Hide throws a COMException. The
	/// hidden flag is set only after a successful hide.
	/// </summary>
	private bool TryHideInNotificationArea()
	{
		if (!CanHideInNotificationArea)
			return false;
		try
		{
			AppWindow.Hide();
			_hiddenInNotificationArea = true;
			return true;
		}
		catch (COMException)
		{
			return false;
		}
	}

	/// <summary>
	/// This builds the Notion settings panel in code. The notice is a polite live region, so
	/// assistive technology announces its text changes. It attaches the click handler itself, so it
	/// is meant to run once.
	/// </summary>
	private void InitializeNotionSettings()
	{
		NotionIntegrationSettings.Children.Add(new TextBlock
		{
			Text = "Notion", FontWeight = FontWeights.SemiBold
		});
		NotionIntegrationSettings.Children.Add(new TextBlock
		{
			Text = LicenseText("NotionDescription"),
			FontSize = 11, TextWrapping = TextWrapping.Wrap
		});
		NotionIntegrationSettings.Children.Add(_notionState);
		NotionIntegrationSettings.Children.Add(_notionWorkspace);
		StackPanel actionLine = new() { Orientation = Orientation.Horizontal, Spacing = 8 };
		actionLine.Children.Add(_notionProgress);
		actionLine.Children.Add(_notionAction);
		NotionIntegrationSettings.Children.Add(actionLine);
		AutomationProperties.SetLiveSetting(_notionNotice,
			AutomationLiveSetting.Polite);
		NotionIntegrationSettings.Children.Add(_notionNotice);
		_notionAction.Click += NotionAction_Click;
		PresentNotionSettings();
	}

	/// <summary>
	/// On any listed failure the connection is treated as disconnected and an error notice is
	/// shown. Either way the panel is re-rendered.
	/// </summary>
	private void ReloadNotionConnection()
	{
		if (_windowClosed) return;
		try
		{
			NotionConnectionState state = _notion.GetConnection();
			_notionConnected = state.Connected;
			_notionWorkspace.Text = state.WorkspaceName ?? string.Empty;
		}
		catch (Exception error) when (error is IOException or UnauthorizedAccessException or
			System.Security.Cryptography.CryptographicException or InvalidDataException or
			JsonException or NotionConnectionException)
		{
			_notionConnected = false;
			_notionWorkspace.Text = string.Empty;
			_notionNotice.Text = LicenseText("NotionErrorResponse");
		}
		PresentNotionSettings();
	}

	private void PresentNotionSettings()
	{
		// The panel depends only on _notionConnected, the workspace text and whether an attempt is
		// running. The action button reads Cancel during an attempt, otherwise Disconnect or
		// Connect.
		_notionState.Text = LicenseText(_notionConnected
			? "NotionConnected" : "NotionNotConnected");
		_notionWorkspace.Visibility = _notionConnected && !string.IsNullOrEmpty(_notionWorkspace.Text)
			? Visibility.Visible : Visibility.Collapsed;
		bool attemptInProgress = _notionAuthorization is not null;
		_notionProgress.IsActive = attemptInProgress;
		_notionProgress.Visibility = attemptInProgress
			? Visibility.Visible : Visibility.Collapsed;
		_notionAction.Content = LicenseText(attemptInProgress ? "LibraryCancel"
			: _notionConnected ? "NotionDisconnect" : "NotionConnect");
	}

	/// <summary>
	/// The one button has three roles. During an attempt it cancels that attempt. When connected it
	/// disconnects synchronously and reloads. Otherwise it starts a new connect attempt.
	/// </summary>
	private async void NotionAction_Click(object sender, RoutedEventArgs args)
	{
		if (_windowClosed) return;
		if (_notionAuthorization is { } linkedAttempt)
		{
			linkedAttempt.Cancel();
			return;
		}
		_notionNotice.Text = string.Empty;
		if (_notionConnected)
		{
			try
			{
				_notion.Disconnect();
				_notionNotice.Text = LicenseText("NotionDisconnected");
			}
			catch (Exception error) when (error is IOException or UnauthorizedAccessException)
			{
				_notionNotice.Text = LicenseText("NotionErrorResponse");
			}
			ReloadNotionConnection();
			return;
		}
		using CancellationTokenSource attempt = CancellationTokenSource.CreateLinkedTokenSource(
			_lifetimeCancellation.Token);
		_notionAuthorization = attempt;
		PresentNotionSettings();
		try
		{
			// The delegate opens the URI with the system launcher and honors the attempt's token.
			await _notion.ConnectAsync(
				(uri, token) => Launcher.LaunchUriAsync(uri).AsTask(token), attempt.Token);
			if (!_windowClosed) _notionNotice.Text = LicenseText("NotionConnected");
		}
		catch (OperationCanceledException) when (attempt.IsCancellationRequested) { }
		catch (NotionConnectionException error)
		{
			if (!_windowClosed)
				_notionNotice.Text = NotionPresentation.ErrorText(error, LicenseText, false);
		}
		catch (Exception error) when (error is IOException or UnauthorizedAccessException or
			System.Security.Cryptography.CryptographicException or InvalidDataException or
			InvalidOperationException or COMException)
		{
			if (!_windowClosed)
				_notionNotice.Text = LicenseText("NotionErrorUnavailable");
		}
		finally
		{
			// The field is cleared before reloading, so the button shows Connect or Disconnect
			// again instead of Cancel.
			_notionAuthorization = null;
			if (!_windowClosed) ReloadNotionConnection();
		}
	}

	private void CheckPermissionsButton_Click(object sender, RoutedEventArgs e)
	{
		ShowOnboarding(false);
	}

	/// <summary>
	/// The sidebar and content are hidden while onboarding shows. A first run starts at Welcome,
	/// otherwise the Permissions page opens.
	/// </summary>
	private void ShowOnboarding(bool firstRun)
	{
		_showingFirstRun = firstRun;
		OnboardingBrandName.Text = InstalledAppBuild.Current.Name;
		MainSidebar.Visibility = Visibility.Collapsed;
		MainContent.Visibility = Visibility.Collapsed;
		OnboardingPanel.Visibility = Visibility.Visible;
		ShowOnboardingPage(firstRun ? OnboardingPage.Welcome : OnboardingPage.Permissions);
		// Focus is set later through the dispatcher and is skipped if onboarding has closed by
		// then.
		DispatcherQueue.TryEnqueue(() =>
		{
			if (OnboardingPanel.Visibility == Visibility.Visible)
				OnboardingNextButton.Focus(FocusState.Programmatic);
		});
	}

	private void ShowOnboardingPage(OnboardingPage page)
	{
		_onboardingPage = page;
		// Readiness is reset on every page change, and the Prefix picks the Title and Detail text
		// keys. The default arm covers Mode and any other value.
		_onboardingReadiness = null;
		(string Prefix, string Glyph) = page switch
		{
			OnboardingPage.Welcome => ("OnboardingWelcome", "\uE722"),
			OnboardingPage.Capture => ("OnboardingCapture", "\uE714"),
			OnboardingPage.Edit => ("OnboardingEdit", "\uE70F"),
			OnboardingPage.Permissions => ("OnboardingPermission", "\uE713"),
			_ => ("OnboardingMode", "\uE714")
		};
		OnboardingPageIcon.Glyph = Glyph;
		OnboardingPageTitle.Text = LicenseText(Prefix + "Title");
		OnboardingPageDetail.Text = LicenseText(Prefix + "Detail");
		ShowOnboardingFeatures(page, Prefix);
		OnboardingQuickStart.Text = LicenseText(_showingFirstRun
			? "OnboardingQuickStart" : "OnboardingCheckPermissions");
		OnboardingProgress.Visibility = _showingFirstRun
			? Visibility.Visible : Visibility.Collapsed;
		OnboardingProgress.Children.Clear();
		// The progress text assumes enum values count from 0 in declaration order. For example,
		// with five pages, a page of value 2 reads as 3 of 5.
		OnboardingPage[] pages = [.. Enum.GetValues<OnboardingPage>()];
		AutomationProperties.SetHelpText(OnboardingPageTitle, _showingFirstRun
			? LicenseText("OnboardingProgressFormat", (int)page + 1, pages.Length)
			: string.Empty);
		// Raising LiveRegionChanged lets screen readers announce the new page title.
		FrameworkElementAutomationPeer.FromElement(OnboardingPageTitle)?
			.RaiseAutomationEvent(AutomationEvents.LiveRegionChanged);
		// One dot is drawn per page. The active page is 7 pixels and uses the accent brush, while
		// the rest are 6 pixels.
		if (_showingFirstRun)
		foreach (OnboardingPage progressPage in pages)
		{
			bool active = progressPage == page;
			OnboardingProgress.Children.Add(new Ellipse
			{
				Width = active ? 7 : 6, Height = active ? 7 : 6,
				Fill = active ? App.AccentBrush : new SolidColorBrush(
					Color.FromArgb(255, 89, 90, 96))
			});
		}
		OnboardingBackButton.Visibility = _showingFirstRun
			? Visibility.Visible : Visibility.Collapsed;
		OnboardingBackButton.IsEnabled = page != OnboardingPage.Welcome;
		OnboardingBackButton.Content = LicenseText("OnboardingBack");
		// Outside the first run the button finishes with Done. On the Mode page it starts the app,
		// and on other pages it advances.
		OnboardingNextButton.Content = LicenseText(!_showingFirstRun
			? "LibraryEditDone"
			: page == OnboardingPage.Mode ? "OnboardingStart" : "OnboardingNext");
		// The view jumps back to the top without animation, because the final argument disables
		// it.
		OnboardingScroll.ChangeView(null, 0, null, true);
		OnboardingDetails.Children.Clear();
		switch (page)
		{
			case OnboardingPage.Permissions:
				ShowOnboardingReadiness();
				// The readiness recheck is started without awaiting, so the page renders right
				// away.
				RecheckRecordingReadinessAsync();
				break;
			case OnboardingPage.Mode:
				ShowOnboardingModes();
				break;
			default:
				ShowOnboardingShowcase(page);
				break;
		}
	}

	/// <summary>
	/// Below 700 pixels wide, the details move under the content and the second column collapses.
	/// For example, width 650 puts the details at row 1, column 0. The early return skips the work
	/// when the current row already matches the layout.
	/// </summary>
	private void OnboardingContent_SizeChanged(object sender, SizeChangedEventArgs args)
	{
		bool stacked = args.NewSize.Width < 700;
		if (stacked == (Grid.GetRow(OnboardingDetails) == 1))
			return;
		OnboardingContent.ColumnSpacing = stacked ? 0 : 40;
		OnboardingContent.ColumnDefinitions[1].Width = stacked
			? new GridLength(0) : new GridLength(1.15, GridUnitType.Star);
		Grid.SetColumn(OnboardingDetails, stacked ? 0 : 1);
		Grid.SetRow(OnboardingDetails, stacked ? 1 : 0);
	}
}
