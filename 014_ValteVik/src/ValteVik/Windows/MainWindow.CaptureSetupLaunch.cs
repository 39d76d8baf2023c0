/*
 * Runs the capture setup flow from the main window and opens a downloaded update file.
 * ShowCaptureSetupAsync first handles cases that need no setup dialog, such as a busy state, the
 * screenshot library, browser mode or a quick-screenshot block. Otherwise it marks setup as open,
 * disables capture entry points, and loops through the dialog and the capture launch.
 * OpenMediaForUpdateInstallAsync tries an installer-targeted launch, then falls back to Explorer,
 * and returns a status text key or null.
 */
using Microsoft.UI;
using Microsoft.UI.Input;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.Web.WebView2.Core;
using ValteVik.Contracts;
using ValteVik.Intelligence;
using ValteVik.Windows.Capture;
using ValteVik.Windows.Export;
using ValteVik.Windows.Licensing;
using ValteVik.Windows.Project;
using ValteVik.Windows.RegionPicker;
using ValteVik.Windows.Settings;
using ValteVik.Windows.Storage;
using SkiaSharp;
using Windows.Graphics;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.System;
using System.Text.Json;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Windows.Input;
using Windows.UI;
using Windows.ApplicationModel.DataTransfer;
using DragStartingEventArgs = Microsoft.UI.Xaml.DragStartingEventArgs;
using DragEventArgs = Microsoft.UI.Xaml.DragEventArgs;
using Drawing = System.Drawing;

namespace ValteVik.Windows;

public sealed partial class MainWindow
{
    private async Task ShowCaptureSetupAsync(
        OpenedProject? tutorialOriginal = null,
        bool fromNotificationArea = false,
        CaptureMode? modeOverride = null,
        Control? launcher = null)
    {
        // Only a tutorial rerecord gets a busy notice when setup can't open or a browser capture
        // window already exists. Other callers return silently.
        if (!CanOpenCaptureSetup(tutorialOriginal, fromNotificationArea)
            || (tutorialOriginal?.Manifest.Mode == CaptureMode.Browser
                && _browserCaptureWindow is not null))
        {
            if (tutorialOriginal is not null && !_windowClosed)
                await ShowTutorialRerecordNoticeAsync("TutorialUpdateRecordBusy");
            return;
        }
        // While the screenshot library is showing, a plain in-window launch takes a screenshot
        // directly instead of opening setup.
        if (ShowingScreenshotLibrary && !fromNotificationArea
            && tutorialOriginal is null)
        {
            await CaptureScreenshotReplyAsync();
            return;
        }
        // An explicit mode wins. Otherwise the library filter sets the scope, except from the
        // notification area, where it stays null. A tutorial's recorded mode overrides this scope.
        var scope = modeOverride ?? (fromNotificationArea ? null : _libraryModeFilter);
        if ((tutorialOriginal?.Manifest.Mode ?? scope) == CaptureMode.Browser)
        {
            ShowCaptureBrowser(tutorialOriginal);
            return;
        }
        if (_browserCaptureWindow?.BlocksQuickScreenshot == true)
            return;

        // Captured before any await so the finally block can tell whether the user moved to
        // another project, in which case focus is left alone.
        var projectRevision = _projectNavigationRevision;
        var focusRestore = launcher ?? (RootLayout.XamlRoot is { } root
            ? FocusManager.GetFocusedElement(root) as Control
            : null);
        var restoreFocus = false;
        // Set just before the try so the finally block undoes it even if the dialog throws.
        _captureSetupOpen = true;
        SetCaptureEntryEnabled(false);

        try
        {
            var defaultMode = tutorialOriginal?.Manifest.Mode
                ?? _preferences.Capture.ModeForScope(scope);
            CaptureSetupSelection? initialSelection = null;
            // After a failed launch, initialSelection pre-fills the reopened dialog with the
            // previous choice so the user can retry.
            while (CanStartCapture(tutorialOriginal, fromNotificationArea))
            {
                var selection = await ShowCaptureSetupAsync(
                    defaultMode,
                    initialSelection,
                    tutorialOriginal?.Manifest);
                // A null selection means the dialog was dismissed. Only this path asks for focus
                // to be restored.
                if (selection == null)
                {
                    restoreFocus = true;
                    break;
                }

                // Rechecked because conditions may have changed while the dialog was open.
                if (!CanStartCapture(tutorialOriginal, fromNotificationArea)) break;
                if (selection.Request.Region is { } region)
                    await RememberCaptureRegionAsync(
                        region,
                        selection.Request.ConfirmedDisplay);
                var failure = await LaunchSelectedCaptureAsync(
                    selection.Request,
                    tutorialOriginal,
                    fromNotificationArea);
                // A null failure means the capture started and the loop ends. A non-null failure
                // is shown, and the dialog reopens.
                if (failure is null || _windowClosed) break;
                await ShowCameraPreviewDeleteDialog(failure);

                initialSelection = selection;
            }
        }
        catch (OperationCanceledException) when (_lifetimeCancellation.IsCancellationRequested)
        {
        }
        catch (Exception error)
        {
            // Cancellation caused by window shutdown is swallowed above. Other errors go to the
            // status bar while the window still exists.
            if (!_windowClosed)
                StatusText.Text = LicenseText("CaptureSetupFailure", error.Message);
        }
        finally
        {
            _captureSetupOpen = false;
            if (!_windowClosed)
            {
                SetCaptureEntryEnabled(_recordingState.CanStart);
                // If the saved element can't take focus, the start button gets it instead.
                if (restoreFocus
                    && !_applicationExitInProgress
                    && !fromNotificationArea
                    && tutorialOriginal is null
                    && projectRevision == _projectNavigationRevision
                    && LibraryPanel.Visibility == Visibility.Visible
                    && focusRestore?.Focus(FocusState.Programmatic) != true)
                {
                    StartButton.Focus(FocusState.Programmatic);
                }
            }
        }
    }

    private async Task<string?> OpenMediaForUpdateInstallAsync(
        string path,
        CancellationToken token)
    {
        // Cancellation is checked right after the file lookup, so a cancel during that await stops
        // before any launch.
        var file = await StorageFile.GetFileFromPathAsync(path).AsTask(token);
        token.ThrowIfCancellationRequested();
        if (!CanStartUpdateInstall()) return null;

        try
        {
            // Both a false result and a COMException fall through to the Explorer fallback.
            var options = new LauncherOptions
            {
                TargetApplicationPackageFamilyName = AppInstallerPackageFamily
            };
            if (await Launcher.LaunchFileAsync(file, options))
                return "SettingsUpdatesInstallerOpened";
        }
        catch (COMException)
        {
            // Windows Explorer remains the final recovery action.
        }

        token.ThrowIfCancellationRequested();
        // The Explorer status is reported only when the install may still start and the reveal
        // succeeds. Otherwise the result is null.
        return CanStartUpdateInstall()
            && await RevealFileInExplorerAsync(file, token)
            ? "SettingsUpdatesInstallerInExplorer"
            : null;
    }
}
