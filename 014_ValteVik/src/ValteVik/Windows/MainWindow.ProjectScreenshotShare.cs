/*
 * Shares one tutorial step's screenshot from the open project, either as a bitmap copied to the
 * clipboard or as a file saved in a chosen reply format, and hosts a generic content dialog and a
 * camera check dialog. The share path rechecks after each await that the project and its
 * navigation revision still match, and turns a changed-delivery exception into a preview refresh
 * and a status message. The share and the generic dialog each block reentry with a window-level
 * flag that is cleared in finally. The camera check hands its controls to a session object and
 * cancels a linked token when it closes.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using ValteVik.Contracts;
using ValteVik.Windows.Capture;
using ValteVik.Windows.Export;
using ValteVik.Windows.Integrations;
using ValteVik.Windows.Licensing;
using ValteVik.Windows.Project;
using ValteVik.Windows.RegionPicker;
using ValteVik.Windows.Settings;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Windows.ApplicationModel.DataTransfer;
using Windows.Foundation;
using Windows.Graphics.Imaging;
using Windows.Graphics;
using Windows.Graphics.DirectX.Direct3D11;
using Windows.Media.Capture;
using Windows.Media.Core;
using Windows.Media.MediaProperties;
using Windows.Media.Transcoding;
using Windows.Storage;
using Windows.Storage.Streams;
using Windows.System;
using Windows.UI;
using Windows.UI.Popups;
using Windows.UI.ViewManagement;
using WinRT.Interop;

namespace ValteVik.Windows;

public sealed partial class MainWindow : Window
{
    private async Task ShareProjectScreenshotAsync(OpenedProject baseline, Guid stepId, ScreenshotReplyFormat? format)
    {
        // Any of these conditions ends the share before the flag is set, so a second share request
        // while one is running does nothing.
        if (_sharingProjectScreenshot || _licenseDialogOpen || ShowingProjectVideo
            || ProjectPanel.Visibility != Visibility.Visible || !CanEditProjectSteps()
            || !TryGetCurrentProject(baseline, out OpenedProject project))
        {
            return;
        }

        // The revision is captured before any await and passed, together with baseline, to every
        // later CanContinueProjectExport check.
        long navigation = _projectNavigationRevision;
        _sharingProjectScreenshot = true;
        CancellationToken token = _lifetimeCancellation.Token;
        // A fingerprint is expected only when the requested step is the selected one. Otherwise
        // both expected and visibleEvidence are null, and delivery is prepared without the
        // on-screen background fingerprint.
        ProjectFileFingerprint? expected = TryGetSelectedProjectStep(out _, out CaptureStep? selected)
            && selected.Id == stepId ? _selectedStepFingerprint : null;
        (Guid StepId, ProjectFileFingerprint Fingerprint)? visibleEvidence = expected is null
            ? null
            : (stepId, _selectedStepBackground);
        try
        {
            // Stays 0 unless the delivery changed; 1 makes the block after the inner try refresh
            // the preview.
            int attempt = 0;
            ScreenshotReplyDelivery delivery;
            try
            {
                // A null format means a clipboard copy, and encoding then holds the enum's default
                // value. It is still passed to the paid-access check but reaches no file dialog.
                ScreenshotReplyFormat encoding = format.GetValueOrDefault();
                if (ScreenshotReplyFormats.RequiresPaidAccess(encoding, 1))
                {
                    await _licenseManager.InitializeAsync(token);
                }

                // A redaction scan still pending for this project must finish before the
                // screenshot is read, so the status shows a waiting message meanwhile.
                if (_pendingRedactionScans.TryGetValue(baseline.Manifest.Id, out var redactionScan))
                {
                    StatusText.Text = LicenseText("PrivacyWaitingForScan");
                    await redactionScan.WaitAsync(token);
                }
                // Project and step are read again after the waits; if either is gone the share
                // ends silently, and finally still clears the flag.
                if (!CanContinueProjectExport(baseline, navigation)
                    || !TryReadShareableProjectScreenshot(baseline, stepId, out project, out CaptureStep? savedStep))
                {
                    return;
                }

                delivery = await ScreenshotReplyDelivery.PrepareTutorialStepAsync(
                    _projectLibrary,
                    project,
                    stepId,
                    expected,
                    token,
                    visibleEvidence);
                // Called right after preparation and before anything is rendered or written.
                RequireUnchangedProjectScreenshot(project);
                if (format is null)
                {
                    // Preparation awaited, so the project and revision are checked again before
                    // rendering.
                    if (!CanContinueProjectExport(baseline, navigation))
                    {
                        return;
                    }

                    // Rendering runs on a thread-pool thread, and the resulting PNG bytes are then
                    // wrapped in a stream for the data package.
                    byte[] pngBytes = await Task.Run(() => delivery.RenderPngAsync(CurrentExportEntitlement, token), token);
                    using IRandomAccessStream image = await ScreenshotPreviewImages.OpenPngStreamAsync(pngBytes);
                    DataPackage package = new();
                    package.SetBitmap(RandomAccessStreamReference.CreateFromStream(image));
                    // The package only receives attribution inside the callback handed to
                    // PublishClipboardAsync, which also gets the continuation check and
                    // entitlement source.
                    await delivery.PublishClipboardAsync(
                        () => CanContinueProjectExport(baseline, navigation),
                        CurrentExportEntitlement,
                        () =>
                        {
                            // The entitlement is read again here rather than reused from before
                            // the render.
                            AttributionPolicy.ApplyToDataPackage(package, CurrentExportEntitlement());
                            StatusText.Text = LicenseText("ScreenshotCopyDone");
                        },
                        token);
                }
                else if (await ScreenshotDeliveryFileDialog.ShowAsync(
                    this,
                    delivery,
                    encoding,
                    SafeExportName(savedStep.Title),
                    LicenseText,
                    () => CanContinueProjectExport(baseline, navigation),
                    () => ConfirmPaidReplyFormatOverwriteAsync(encoding, 1),
                    CurrentExportEntitlement,
                    token)
                    && CanContinueProjectExport(baseline, navigation))
                {
                    // Success is reported only when the dialog returned true and the project is
                    // still current afterwards.
                    StatusText.Text = LicenseText("ScreenshotExportDone");
                }

                savedStep = null;
            }
            catch (OperationCanceledException) when (token.IsCancellationRequested)
            {
            }
            catch (ScreenshotReplyDeliveryChangedException)
            {
                // Only the flag is set here; the refresh is awaited after the try so it runs
                // outside the catch.
                attempt = 1;
            }
            catch (Exception error) when (
                error is IOException or InvalidDataException or UnauthorizedAccessException
                    or InvalidOperationException or TimeoutException or ExternalException)
            {
                // Surface the localized outcome, but keep unexpected defects
                // in the handler's diagnostic path.
                if (!_windowClosed && TryGetCurrentProject(baseline, out _))
                {
                    // The failure text is shown only while the window is open and the same project
                    // is still current.
                    StatusText.Text = LicenseText(
                        format is null ? "ScreenshotCopyFailed" : "ScreenshotExportFailed");
                }
            }

            if (attempt == 1 && CanContinueProjectExport(baseline, navigation))
            {
                // The preview is refreshed only if the primary row still shows the shared step,
                // and each refresh takes a new preview version number.
                ProjectStepItem primaryRow = PrimaryProjectStepRow();
                if (primaryRow is not null && primaryRow.Id == stepId)
                {
                    await RefreshSelectedStepPreviewAsync(
                        stepId,
                        ++_stepPreviewVersion);
                }

                // The refresh was awaited, so the project is checked once more before the status
                // is written.
                if (!CanContinueProjectExport(baseline, navigation))
                {
                    return;
                }

                StatusText.Text = LicenseText("ProjectScreenshotDeliveryChanged");
            }
        }
        finally
        {
            // Runs on every exit, including the early returns and handled exceptions.
            _sharingProjectScreenshot = false;
        }
    }
}

public sealed partial class MainWindow
{
    /// <summary>
    /// Returns None without showing anything when another menu or license dialog is open, the app
    /// is exiting, the window is closed or no XamlRoot exists.
    /// </summary>
    private async Task<ContentDialogResult> ShowReferencedContentAsync(
        string title,
        UIElement content,
        string? primaryButtonText = null,
        string? automationId = null,
        bool showTitle = true)
    {
        if (_applicationMenuDialogOpen
            || _licenseDialogOpen
            || _applicationExitInProgress
            || _windowClosed
            || RootLayout.XamlRoot is not Microsoft.UI.Xaml.XamlRoot root)
        {
            return ContentDialogResult.None;
        }

        // Held for the whole ShowAsync call so nested menu dialogs are refused until it returns.
        _applicationMenuDialogOpen = true;
        try
        {
            ContentDialog dialog = new()
            {
                XamlRoot = root,
                Title = showTitle ? title : null,
                Content = content,
                CloseButtonText = LicenseText("ApplicationMenuClose"),
                DefaultButton = primaryButtonText is null
                    ? ContentDialogButton.Close
                    : ContentDialogButton.Primary
            };
            if (primaryButtonText is not null)
            {
                dialog.PrimaryButtonText = primaryButtonText;
            }
            if (automationId is not null)
            {
                AutomationProperties.SetAutomationId(dialog, automationId);
            }
            // The title becomes the automation name even when showTitle is false, so assistive
            // tools still announce it.
            AutomationProperties.SetName(dialog, title);
            return await dialog.ShowAsync();
        }
        finally
        {
            _applicationMenuDialogOpen = false;
        }
    }

    private async Task ShowCameraCheckAsync()
    {
        using CancellationTokenSource operation = CancellationTokenSource.CreateLinkedTokenSource(
            _lifetimeCancellation.Token);
        // Linked to the window lifetime, so closing the window also cancels any camera work.
        CancellationToken token = operation.Token;
        string title = LicenseText("CaptureCameraCheck");
        TextBlock status = new() { TextWrapping = TextWrapping.Wrap };
        // The test button starts disabled; only the session's handlers can change it.
        Button test = new() { Content = title, IsEnabled = false };
        Button refresh = new() { Content = LicenseText("CaptureRefreshDevices") };
        ComboBox devices = new()
        {
            Header = LicenseText("CaptureMediaDeviceChoose", LicenseText("CaptureCamera")),
            HorizontalAlignment = HorizontalAlignment.Stretch
        };
        // Opens the system camera privacy settings page through the ms-settings URI.
        HyperlinkButton privacy = new()
        {
            Content = LicenseText("CaptureCameraPrivacySettings"),
            NavigateUri = new Uri("ms-settings:privacy-webcam")
        };
        StackPanel commands = new()
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8
        };
        commands.Children.Add(test);
        commands.Children.Add(refresh);
        ContentDialog dialog = new()
        {
            XamlRoot = RootLayout.XamlRoot,
            Title = title,
            CloseButtonText = LicenseText("LibraryEditDone"),
            Content = new StackPanel
            {
                Spacing = 8,
                Children = { devices, commands, status, privacy }
            }
        };
        AutomationProperties.SetAutomationId(dialog, "CaptureCameraCheckDialog");
        // The session runs loading and testing one at a time; closing the dialog cancels both.
        CameraCheckSession session = new(this, refresh, devices, test, status, operation, token);
        devices.SelectionChanged += session.DevicesSelectionChanged;
        dialog.Opened += session.DialogOpened;
        refresh.Click += session.RefreshClick;
        test.Click += session.TestClick;
        dialog.Closing += session.DialogClosing;
        // The window's Activated event is also routed to the session and removed again in finally.
        Activated += session.OwnerActivated;
        try
        {
            await dialog.ShowAsync();
        }
        finally
        {
            Activated -= session.OwnerActivated;
            // Cancel runs after the handler is removed and before the using statement disposes the
            // source.
            operation.Cancel();
        }
    }
}
