/*
 * Runs several main-window tasks: a single-field text prompt, decoding embedded about artwork into
 * a bitmap, the onboarding recording-readiness check, reporting a failed screenshot trash, and
 * hiding the window to the notification area. The readiness check runs the environment evaluation
 * and the microphone status read on background tasks, then renders the results into the onboarding
 * view. It checks after each await that that view is still shown. Closing to the notification area
 * settles pending settings and document edits before hiding, and falls back to an application exit
 * when hiding is not possible. Several steps stop early once `_windowClosed` is set.
 */
using Microsoft.Graphics.Canvas;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Navigation;
using ValteVik.Windows;
using ValteVik.Windows.Capture;
using ValteVik.Windows.Export;
using ValteVik.Windows.Integrations;
using ValteVik.Windows.Services;
using ValteVik.Windows.Storage;
using Microsoft.UI.Xaml.Media.Animation;
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Microsoft.Win32;
using Microsoft.Windows.AppLifecycle;
using System.Collections.Immutable;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using Microsoft.Web.WebView2.Core;
using Windows.Foundation;
using Windows.Graphics.Imaging;
using Windows.Storage;
using Windows.Storage.FileProperties;
using Windows.Storage.Streams;
using Windows.System;
using Windows.ApplicationModel.DataTransfer;
using WinRT.Interop;
using ValteVik.Windows.Settings;
using Windows.Storage.Pickers;
using WinUiBorderThickness = Microsoft.UI.Xaml.Thickness;
namespace ValteVik.Windows;

public sealed partial class MainWindow : Window
{
    /// <summary>
    /// Returns the entered text only when the primary button closes the dialog, and null on cancel
    /// or when the window closed while the dialog was open.
    /// </summary>
    private async Task<string?> PromptLicenseTextAsync(
        string fieldKey,
        string initialText,
        string? descriptionKey,
        string titleKey,
        string confirmKey)
    {
        var field = new TextBox
        {
            Header = LicenseText(fieldKey),
            Text = initialText
        };
        AutomationProperties.SetAutomationId(field, fieldKey);
        FrameworkElement content = field;
        // With a description, the field is wrapped in a stack below the wrapped description text;
        // otherwise the field alone is the dialog content.
        if (descriptionKey is not null)
        {
            var stack = new StackPanel { Spacing = 8 };
            stack.Children.Add(new TextBlock
            {
                Text = LicenseText(descriptionKey),
                TextWrapping = TextWrapping.Wrap
            });
            stack.Children.Add(field);
            content = stack;
        }
        var dialog = new ContentDialog
        {
            XamlRoot = Content.XamlRoot,
            Title = LicenseText(titleKey),
            PrimaryButtonText = LicenseText(confirmKey),
            CloseButtonText = LicenseText("LibraryCancel"),
            DefaultButton = ContentDialogButton.Primary,
            IsPrimaryButtonEnabled = !string.IsNullOrWhiteSpace(field.Text),
            Content = content
        };
        AutomationProperties.SetAutomationId(dialog, titleKey);
        // The enabled state is set once at construction and then kept in step with each edit, so
        // whitespace-only text can never be confirmed.
        field.TextChanged += (_, _) =>
            dialog.IsPrimaryButtonEnabled = !string.IsNullOrWhiteSpace(field.Text);
        dialog.Opened += (_, _) =>
        {
            // Any exception from focusing is ignored so that the text is still selected for quick
            // replacement.
            try { field.Focus(FocusState.Programmatic); } catch { }
            field.SelectAll();
        };
        var result = await dialog.ShowAsync();
        return result == ContentDialogResult.Primary && !_windowClosed ? field.Text : null;
    }

    private async Task<BitmapImage?> LoadElectronAboutArtworkAsync()
    {
        try
        {
            // A missing resource returns null rather than throwing.
            using var source = typeof(MainWindow).Assembly.GetManifestResourceStream(
                "ValteVik.AboutArtwork.png");
            if (source is null)
            {
                return null;
            }
            // The resource stream is buffered into a byte array because the DataWriter writes from
            // an array.
            using var bytes = new MemoryStream();
            await source.CopyToAsync(bytes);
            using var stream = new InMemoryRandomAccessStream();
            using (var writer = new DataWriter(stream))
            {
                writer.WriteBytes(bytes.ToArray());
                await writer.StoreAsync();
                // Detach first so disposing the writer leaves the stream open.
                writer.DetachStream();
            }
            // Writing leaves the stream position at the end, so it is rewound before the bitmap
            // reads from it.
            stream.Seek(0);
            var image = new BitmapImage();
            await image.SetSourceAsync(stream);
            return image;
        }
        catch (Exception exception) when (
            exception is IOException or System.Runtime.InteropServices.ExternalException)
        {
            return null;
        }
    }

    private async Task RefreshRecordingEnvironmentAsync()
    {
        var view = _onboardingReadiness;
        // A disabled Recheck button means a check is already running, because it is disabled below
        // and re-enabled only in the finally block. Returning here keeps checks from overlapping.
        if (view is null || !ShowingRecordingReadiness(view) || !view.Recheck.IsEnabled
            || _checkingOnboardingCamera)
        {
            return;
        }
        view.Recheck.IsEnabled = false;
        view.Results.Children.Clear();
        AddReadinessCheck("OnboardingChecking");
        view.Microphone.Text = string.Empty;
        // The project location is read once on the UI thread, so the background evaluation uses
        // this value even if preferences change meanwhile.
        var location = _preferences.ProjectLocation;
        var cancellationToken = _lifetimeCancellation.Token;
        try
        {
            // The microphone read starts first so it runs alongside the readiness evaluation. It
            // is awaited only after the evaluation's results are rendered.
            var microphoneTask = Task.Run(ReadOnboardingMicrophoneStatus, cancellationToken);
            try
            {
                var report = await Task.Run(() => new RecordingReadinessService()
                    .Evaluate(location, ProductLauncher.IsMicrophoneStateAvailable()),
                    cancellationToken);
                // The user may have left the readiness view during the await, so results are drawn
                // only if it is still shown.
                if (ShowingRecordingReadiness(view))
                {
                    view.Results.Children.Clear();
                    AddReadinessCheck(report.CanRecord ? "OnboardingReady" : "OnboardingBlocked");
                    foreach (var issue in report.Issues)
                    {
                        var severity = issue.Severity == RecordingEnvironmentSeverity.Blocker
                            ? "OnboardingBlocker"
                            : "OnboardingWarning";
                        // Each issue's text key is built from its code, so code X looks up
                        // "OnboardingIssue_X".
                        AddReadinessCheck(severity, LicenseText(
                            $"OnboardingIssue_{issue.Code}"));
                    }
                }
            }
            catch (Exception exception) when (exception is
                IOException or UnauthorizedAccessException or InvalidOperationException or
                System.Runtime.InteropServices.COMException or Win32Exception)
            {
                // A handled failure replaces the checking entry with a failed entry. Only a
                // CaptureFolderUnavailableException adds an explanatory description.
                if (ShowingRecordingReadiness(view))
                {
                    view.Results.Children.Clear();
                    AddReadinessCheck(
                        "OnboardingCheckFailed",
                        exception is CaptureFolderUnavailableException
                            ? LicenseText("CaptureProjectFolderUnavailable")
                            : null);
                }
            }
            var microphone = await microphoneTask;
            if (ShowingRecordingReadiness(view))
            {
                view.Microphone.Text = LicenseText(microphone);
                // Raising LiveRegionChanged lets screen readers announce the new microphone
                // status.
                FrameworkElementAutomationPeer.FromElement(view.Microphone)?.RaiseAutomationEvent(
                    AutomationEvents.LiveRegionChanged);
            }
        }
        catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
        {
        }
        finally
        {
            // Re-enabling Recheck here also covers cancellation and unhandled failures, but only
            // while the view is still shown.
            if (ShowingRecordingReadiness(view))
            {
                view.Recheck.IsEnabled = true;
            }
        }

        void AddReadinessCheck(string key, string? description = null)
        {
            // Items are disabled so the list only displays results. The automation name joins the
            // heading and any description, for example "Blocked. Folder missing".
            var item = new ListViewItem
            {
                HorizontalContentAlignment = HorizontalAlignment.Stretch,
                IsEnabled = false,
                AccessKey = key,
                Content = OnboardingCheckContent(LicenseText(key), description)
            };
            AutomationProperties.SetName(item, description is null
                ? LicenseText(key)
                : $"{LicenseText(key)}. {description}");
            view.Results.Children.Add(item);
        }
    }

    private async Task ShowScreenshotTrashFailureAsync(
        AppOperationFailure failure,
        string details)
    {
        var title = LicenseText("ScreenshotTrashFailed");
        // While the license dialog is open, or the screenshot library is not visible, the failure
        // goes to the status text instead of a dialog.
        if (_licenseDialogOpen || !ShowingScreenshotLibrary || LibraryPanel.Visibility != Visibility.Visible)
        {
            StatusText.Text = $"{title} {details}";
            return;
        }
        var dialog = new ContentDialog
        {
            XamlRoot = Content.XamlRoot,
            Title = title,
            CloseButtonText = LicenseText("LibraryDeleteOK"),
            DefaultButton = ContentDialogButton.Close,
            Content = new TextBlock
            {
                Text = details,
                TextWrapping = TextWrapping.Wrap
            }
        };
        await dialog.ShowAsync();
    }

    private async Task CloseToNotificationAreaAsync()
    {
        // Returns early if the window is closed, an exit is under way, or a close is already in
        // progress.
        if (_windowClosed || _applicationExitInProgress || _closingMainWindow)
        {
            return;
        }
        // When the window cannot be hidden in the notification area, this becomes an ordinary exit
        // request.
        if (!CanHideInNotificationArea)
        {
            await RequestApplicationExitAsync(null);
            return;
        }
        if (ExitBlockedByOperation || _projectPackagePickerOpen || _localExportProgress != null)
        {
            ShowQuitFeedback("NotificationCloseBusy");
            return;
        }
        // The revision is captured so that a project-file activation arriving during the awaits
        // below cancels the close.
        var requestRevision = _activatedProjectFiles.RequestRevision;
        // This flag marks a close in progress, so re-entrant calls return at the first check. The
        // finally block always clears it.
        _closingMainWindow = true;
        try
        {
            if (SettingsViewIsOpen && HasPendingSettingsDraft())
            {
                if (!await ResolvePendingSettingsBeforeNavigationAsync() || _windowClosed)
                {
                    return;
                }
                CloseSettingsView();
            }
            // Pending document text must be resolved before hiding, and a declined prompt leaves
            // the window open.
            if (!await ResolveDocumentTextExitAsync(true) || _windowClosed)
            {
                return;
            }
            if (requestRevision != _activatedProjectFiles.RequestRevision)
            {
                return;
            }
            // Busy state is checked again because operations or edits may have started during the
            // awaited prompts.
            if (ExitBlockedByOperation || HasProjectEditsForNavigation(true) || HasPendingSettingsDraft())
            {
                ShowQuitFeedback("NotificationCloseBusy");
                return;
            }
            if (VideoIsFullScreen && !ExitVideoFullScreen(false))
            {
                return;
            }
            // Once the window is hidden, any update install is cancelled and the method returns
            // without exiting the application.
            if (TryHideInNotificationArea())
            {
                _updateInstallCancellation?.Cancel();
                return;
            }
        }
        catch (Exception exception) when (exception is
            InvalidOperationException or IOException or System.Runtime.InteropServices.ExternalException)
        {
            ShowQuitFeedback("NotificationCloseBusy");
            return;
        }
        finally
        {
            _closingMainWindow = false;
            if (!_windowClosed)
            {
                // Queues processing of project files activated during the close, unless the window
                // has closed.
                DispatcherQueue.TryEnqueue(() => DrainActivatedProjectFilesAsync());
            }
        }
        // Reached only when hiding failed, so the application exits. The captured revision is
        // passed along with the exit request.
        await RequestApplicationExitAsync(requestRevision);
    }
}
