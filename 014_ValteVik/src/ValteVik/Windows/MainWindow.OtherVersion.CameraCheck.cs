// Another version's camera check dialog, moved verbatim (it tests the camera through WindowsCameraAccess and
// CameraCapture); its twin, the same dialog driven by CameraCheckSession (MW.51) over CaptureCameraAccess, is built.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using ValteVik.Windows.Capture;

namespace ValteVik.Windows;

public sealed partial class MainWindow
{
    private async Task ShowCameraCheckAsync()
    {
        using CancellationTokenSource operation = CancellationTokenSource.CreateLinkedTokenSource(
            _lifetimeCancellation.Token);
        // Cancelled when the dialog closes or when the window's lifetime token is cancelled.
        CancellationToken token = operation.Token;
        string title = LicenseText("CaptureCameraCheck");
        TextBlock status = new() { TextWrapping = TextWrapping.Wrap };
        Button test = new() { Content = title, IsEnabled = false };
        Button refresh = new() { Content = LicenseText("CaptureRefreshDevices") };
        ComboBox devices = new()
        {
            Header = LicenseText("CaptureMediaDeviceChoose", LicenseText("CaptureCamera")),
            HorizontalAlignment = HorizontalAlignment.Stretch
        };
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
        // Shared by loading and testing so they never overlap. All of these handlers run on the UI
        // thread.
        bool busy = false;
        async Task LoadAsync()
        {
            if (busy)
            {
                return;
            }

            busy = true;
            refresh.IsEnabled = test.IsEnabled = false;
            devices.Items.Clear();
            status.Text = LicenseText("CaptureDeviceDetecting");
            try
            {
                // Enumeration uses the lifetime token. A closed dialog is detected right after,
                // and the results are discarded.
                IReadOnlyList<CaptureDevice> installed = await
                    WindowsCameraAccess.GetSelectableDevicesAsync(
                        _lifetimeCancellation.Token).ConfigureAwait(true);
                token.ThrowIfCancellationRequested();
                foreach (CaptureDevice capture in installed)
                {
                    devices.Items.Add(capture);
                }

                // Prefers the saved camera, falls back to the first device, and selects nothing
                // when the list is empty.
                devices.SelectedItem = devices.Items
                    .Cast<CaptureDevice>()
                    .FirstOrDefault(item => item.Id == _preferences.CameraId)
                    ?? devices.Items.Cast<CaptureDevice>().FirstOrDefault();
                bool available = devices.Items.Count > 0;
                test.IsEnabled = available;
                status.Text = !available
                    ? LicenseText("CaptureDeviceNone")
                    : LicenseText("CaptureCameraStatusReady", LicenseText("CaptureCameraTestAvailable"));
            }
            catch (Exception error) when (error is not OperationCanceledException)
            {
                status.Text = LicenseText(DiagnosticText("CameraDescription", error));
            }
            finally
            {
                busy = false;
                refresh.IsEnabled = true;
            }
        }
        // Reloads the device list whenever the window becomes active again, for example after
        // returning from the privacy settings page.
        void OnActivated(object? sender, WindowActivatedEventArgs args)
        {
            if (args.WindowActivationState != WindowActivationState.Deactivated
                && !token.IsCancellationRequested)
            {
                _ = LoadAsync();
            }
        }
        // The test button stays disabled while a load or test is running, even if the selection
        // changes.
        devices.SelectionChanged += (_, _) => test.IsEnabled = !busy && devices.SelectedItem is CaptureDevice;
        dialog.Opened += async (_, _) => await LoadAsync();
        refresh.Click += async (_, _) => await LoadAsync();
        test.Click += async (_, _) =>
        {
            busy = true;
            refresh.IsEnabled = test.IsEnabled = devices.IsEnabled = false;
            status.Text = LicenseText("CaptureCameraStarting");
            // StopAsync is awaited on every path before disposal, so the camera is released before
            // the buttons are re-enabled.
            await using CameraCapture capture = new();
            try
            {
                CaptureDevice requested = devices.SelectedItem as CaptureDevice
                    ?? throw new InvalidOperationException(
                        LicenseText("CaptureMediaDeviceChoose", LicenseText("CaptureCamera")));
                CaptureDevice device = await WindowsCameraAccess.GetDeviceAsync(
                    requested.Id,
                    _lifetimeCancellation.Token);
                token.ThrowIfCancellationRequested();
                // Ten seconds is passed as the start limit for the test capture.
                await capture.StartRawAsync(
                    device,
                    TimeSpan.FromSeconds(10),
                    token);
                token.ThrowIfCancellationRequested();
                await capture.StopAsync().ConfigureAwait(true);
                await LoadAsync();
                status.Text = LicenseText("CaptureCameraWorked");
            }
            catch (OperationCanceledException) when (token.IsCancellationRequested)
            {
                await capture.StopAsync();
                return;
            }
            catch (Exception error)
            {
                await capture.StopAsync();
                CameraCaptureFailure failure = CameraCapture.ClassifyForDiagnostics(
                    error,
                    _lifetimeCancellation.Token);
                // A failure classified as cancellation gets the generic text, because it has no
                // specific message.
                status.Text = failure == CameraCaptureFailure.Cancellation
                    ? LicenseText("CaptureCameraFailedGeneric")
                    : LicenseText(
                        "CaptureCameraFailedIndicated",
                        LicenseText(CameraCapture.UserVisibleMessageKey(failure)));
            }
            finally
            {
                busy = false;
                refresh.IsEnabled = test.IsEnabled = devices.IsEnabled = true;
            }
        };
        // Closing cancels any load or test that is still running.
        dialog.Closing += (_, _) => operation.Cancel();
        Activated += OnActivated;
        try
        {
            await dialog.ShowAsync();
        }
        finally
        {
            // Unsubscribed so the window no longer reloads into a closed dialog. The cancel below
            // also runs if showing the dialog throws.
            Activated -= OnActivated;
            operation.Cancel();
        }
    }
}
