using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using ValteVik.Windows.Export;
using ValteVik.Windows.Integrations;
using ValteVik.Windows.Services;
using Windows.System;

namespace ValteVik.Windows;

// Capture, screenshot-library, onboarding and studio members the capture-group callers use.
public sealed partial class MainWindow
{
    private string? _pendingScreenshotCapture;
    /// <summary>Margin of the playback caption and key badges from the video edge.</summary>
    private const double PlaybackBadgeOffset = 12;

    /// <summary>
    /// A new selection wrapper is built over ScreenshotCards on every read, so it never holds on to
    /// an earlier card list.
    /// </summary>
    private ScreenshotCardSelection _screenshotLibraryFilter => new(ScreenshotCards);

    private IEnumerable<ScreenshotLibraryCard> _screenshotCards =>
        ScreenshotCards.Items.OfType<ScreenshotLibraryCard>();

    private IEnumerable<ProjectStepItem> _screenshotThumbnails =>
        ProjectStepList.Items.OfType<ProjectStepItem>();

    /// <summary>
    /// True whenever _pendingScreenshotCapture holds any value, including an empty string.
    /// </summary>
    private bool IsCaptureInvocation => _pendingScreenshotCapture is not null;

    private bool EditingRecordingStep => _recordingStepEdit is not null;

    private bool _libraryBusy;

    /// <summary>Locks the library and the capture commands while a library item opens or moves.</summary>
    private void SetBusy(bool busy)
    {
        _libraryBusy = busy;
        LibraryScopeList.IsEnabled = !busy;
        ScreenshotCards.IsEnabled = !busy;
        // Capture commands are re-evaluated here, so they stay disabled for as long as
        // _libraryBusy is set.
        CaptureCommandChanged();
    }

    private void CompleteCaptureFeedback(bool fromCapture, bool opened)
    {
        // A capture whose reply could not be opened reports it; the saved capture stays in the library.
        if (fromCapture && !opened && !_windowClosed) StatusText.Text = LicenseText("ScreenshotCaptureFailed");
    }

    private async Task ShowLibraryOpenUnavailableAsync(Exception exception)
    {
        // The window may close, or lose its XamlRoot, before this runs. In that case no dialog is
        // shown and the error is dropped.
        if (_windowClosed || RootLayout.XamlRoot is not { } root) return;
        var dialog = new ContentDialog
        {
            XamlRoot = root,
            Title = LicenseText("LibraryOpenFailed", exception.Message),
            CloseButtonText = LicenseText("TutorialUpdateOK"),
            DefaultButton = ContentDialogButton.Close
        };
        await dialog.ShowAsync();
    }

    private async Task ReturnScreenshotToLibraryAsync(Guid replyId)
    {
        await ShowScreenshotLibraryAsync(false);
        // Runs only after the refresh has finished, so the search covers the updated card list.
        _screenshotLibraryFilter.SelectOnly(_screenshotCards.Where(card => card.Item.Id == replyId));
    }

    private async Task ShowScreenshotLibraryAsync(bool onlyIfChanged)
    {
        ShowMainWindow();
        // If no scope item is tagged Screenshots, the current scope selection is kept.
        LibraryScopeList.SelectedItem = LibraryScopeList.Items.OfType<ListViewItem>()
            .FirstOrDefault(item => item.Tag is LibraryFixedScope.Screenshots) ?? LibraryScopeList.SelectedItem;
        PresentScreenshotLibraryScope();
        await RefreshScreenshotLibraryAsync(onlyIfChanged);
    }

    private void RefreshLicenseStatus() => RefreshLicensePresentationIfChanged();

    /// <summary>
    /// The capture entry is enabled only when the library is idle, the recording state allows a
    /// start, and capture setup is closed.
    /// </summary>
    private void CaptureCommandChanged() =>
        SetCaptureEntryEnabled(!_libraryBusy && _recordingState.CanStart && !_captureSetupOpen);

    private void ScreenshotLibrarySelectionChanged()
    {
        if (!_windowClosed) UpdateLibrarySelectionBar();
    }

    private async Task<bool> ConfirmRejectionAsync(XamlRoot root, string title, string message, string action)
    {
        var dialog = new ContentDialog
        {
            XamlRoot = root,
            Title = title,
            Content = new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap },
            PrimaryButtonText = action,
            CloseButtonText = LicenseText("Cancel"),
            DefaultButton = ContentDialogButton.Close
        };
        // Only the primary button confirms. Cancel, Escape and the default Close button all return
        // false.
        return await dialog.ShowAsync() == ContentDialogResult.Primary;
    }

    private async Task DrainContextualSaveTasksAsync(IReadOnlySet<Guid> ids)
    {
        // Editors are saved one after another. Ids without an open reply editor are skipped.
        foreach (var id in ids)
            if (_screenshotReplies.TryGetValue(id, out var editor)) await editor.SaveBeforeClosingAsync();
    }

    private bool CanOpenLibraryProject(bool requireVisibleLibrary) =>
        IsProjectNavigationIdle() && (!requireVisibleLibrary || LibraryPanel.Visibility == Visibility.Visible);

    /// <summary>
    /// A finished render counts only while no newer preview has started and the same step is still
    /// the primary row. Once the window has closed it never counts.
    /// </summary>
    private bool IsCurrentSelectedRender(Guid stepId, int version) =>
        !_windowClosed && version == _stepPreviewVersion && PrimaryProjectStepRow()?.Id == stepId;

    private async Task<string> ConnectGoogleDriveAsync(CancellationToken token)
    {
        // A cancellation becomes the cancelled message only when this token asked for it. Any
        // other cancellation, and any other exception, reaches the caller.
        try
        {
            await _googleDrive.ConnectAsync((uri, cancel) => Launcher.LaunchUriAsync(uri).AsTask(cancel),
                DriveCallbackText(), token);
            return LicenseText("DriveSettingsConnected");
        }
        catch (OperationCanceledException) when (token.IsCancellationRequested)
        {
            return LicenseText("DriveAccountSetupCancelled");
        }
        catch (GoogleDriveConnectionException error)
        {
            return GoogleDriveErrorText(error);
        }
    }

    private void ApplyCaptureMode() => ApplyCaptureSettings(_preferences.Capture);

    private Task ApplyCaptureShortcutsAsync(bool warnIfUnavailable)
    {
        // Registration is rebuilt from the preferences before anything is published, so the
        // published hotkeys and the unavailable count both reflect this pass.
        _captureNativeHotkeys.Registration.Initialize(EnabledCaptureHotkeys(_preferences));
        PublishActiveCaptureHotkeys();
        ApplyCaptureHotkeySettings();
        if (warnIfUnavailable && _captureNativeHotkeys.Registration.Unavailable.Count > 0)
            StatusText.Text = LicenseText("CaptureHotkeyUnavailableSummary");
        // All the work above is synchronous, so the task is already complete.
        return Task.CompletedTask;
    }

    private static StackPanel OnboardingCheckContent(string title, string? description)
    {
        var panel = new StackPanel { Spacing = 2 };
        panel.Children.Add(new TextBlock { Text = title, TextWrapping = TextWrapping.Wrap });
        if (description is not null)
            panel.Children.Add(new TextBlock { Text = description, Opacity = .75, FontSize = 12, TextWrapping = TextWrapping.Wrap });
        return panel;
    }

    /// <summary>PNG is free; the other reply formats need screenshot Pro access.</summary>
    private async Task<bool> ConfirmPaidReplyFormatOverwriteAsync(ScreenshotReplyFormat format, int screenshotCount)
    {
        // PNG never prompts. For other formats the entitlement is read again after the license
        // center closes, so a dialog result of true without Pro access still returns false.
        if (format == ScreenshotReplyFormat.Png || CurrentExportEntitlement().AllowsScreenshotProFeatures()) return true;
        return await ShowLicenseCenterAsync(LicenseText("ScreenshotProFeature", ScreenshotReplyFormats.Title(format)),
            false, false, ExportEntitlementPolicy.AllowsScreenshotProFeatures)
            && CurrentExportEntitlement().AllowsScreenshotProFeatures();
    }

    /// <summary>
    /// Only the Down flag is tested, so a toggled lock state does not count as pressed.
    /// </summary>
    private static bool IsKeyPressed(VirtualKey key) =>
        (Microsoft.UI.Input.InputKeyboardSource.GetKeyStateForCurrentThread(key)
            & global::Windows.UI.Core.CoreVirtualKeyStates.Down) != 0;
}
