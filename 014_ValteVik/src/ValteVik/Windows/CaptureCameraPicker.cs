/*
 * Builds the camera part of a capture options screen: an on/off toggle, a device combo box with a
 * refresh button, a status line and a link to the system webcam privacy page. Flipping the toggle
 * or clicking refresh runs RefreshAsync, which reads devices through CaptureCameraAccess, rebuilds
 * the combo box only when the list changed, and then UpdateAvailability sets the availability flag
 * and status text. A version counter lets only the newest refresh touch the controls. Changed is
 * raised whenever availability may have moved, so the owner can re-read CanStart and SelectionID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using ValteVik.Windows.Services;

namespace ValteVik.Windows;

internal sealed class CaptureCameraPicker
{
    private readonly StackPanel _details = new() { Spacing = 5 };
    private readonly ComboBox _devices = new() { HorizontalAlignment = HorizontalAlignment.Stretch };
    private readonly TextBlock _status = new() { FontSize = 11, TextWrapping = TextWrapping.Wrap };
    private readonly Button _refresh = new();
    /// <summary>
    /// Turns a text key and its format arguments into display text.
    /// </summary>
    private readonly Func<string, object[], string> _text;
    private readonly CancellationToken _cancellationToken;
    /// <summary>
    /// Raised once per refresh; a refresh updates the controls only while its number is still the
    /// latest.
    /// </summary>
    private int _refreshVersion;
    /// <summary>
    /// True while PopulateDevices rebuilds the items, so the SelectionChanged raised by that
    /// rebuild does not overwrite SelectionID.
    /// </summary>
    private bool _updatingDevices;
    private bool _available;
    /// <summary>
    /// False until a device list has loaded and again after a device error; while false, combo
    /// selections are ignored and the combo stays disabled.
    /// </summary>
    private bool _hasCatalog;
    private IReadOnlyList<CaptureCameraDevice> _catalog = Array.Empty<CaptureCameraDevice>();

    internal CaptureCameraPicker(
        RecordingCaptureOptions defaults,
        Func<string, object[], string> text,
        CancellationToken cancellationToken)
    {
        _text = text;
        _cancellationToken = cancellationToken;
        // Null stands for the system default camera.
        SelectionID = defaults.CameraDeviceID;
        Toggle = new ToggleSwitch
        {
            IsOn = defaults.RecordsCamera,
            OnContent = null,
            OffContent = null,
            MinWidth = 0
        };
        // The list stays empty until RefreshAsync runs, for example through Refresh or a toggle
        // change.
        _details.Visibility = Toggle.IsOn ? Visibility.Visible : Visibility.Collapsed;
        AutomationProperties.SetName(_devices, Text("CaptureMediaDeviceChoose", Text("CaptureCamera")));
        AutomationProperties.SetAutomationId(Toggle, "CaptureCameraToggle");
        AutomationProperties.SetAutomationId(_devices, "CaptureCameraDevice");
        AutomationProperties.SetAutomationId(_status, "CaptureCameraStatus");
        _refresh.Content = Text("CaptureRefreshDevices");
        _refresh.Click += async (_, _) => await RefreshAsync();
        var row = new Grid { ColumnSpacing = 6 };
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        row.Children.Add(_devices);
        row.Children.Add(_refresh);
        Grid.SetColumn(_refresh, 1);
        _details.Children.Add(row);
        _details.Children.Add(_status);
        _details.Children.Add(new HyperlinkButton
        {
            Content = Text("CaptureCameraPrivacySettings"),
            NavigateUri = new Uri("ms-settings:privacy-webcam")
        });
        Toggle.Toggled += async (_, _) => await RefreshAsync();
        // The default item has no Tag, so picking it sets SelectionID to null; the disconnected
        // placeholder is disabled and keeps its stored ID.
        _devices.SelectionChanged += (_, _) =>
        {
            if (_updatingDevices || !_hasCatalog ||
                _devices.SelectedItem is not ComboBoxItem selected) return;
            SelectionID = selected.Tag as string;
            UpdateAvailability();
        };
    }

    internal ToggleSwitch Toggle { get; }
    internal UIElement Details => _details;
    internal string? SelectionID { get; private set; }
    /// <summary>
    /// With the camera switched off nothing needs checking, so starting is allowed.
    /// </summary>
    internal bool CanStart => !Toggle.IsOn || _available;
    internal event Action? Changed;

    internal void Refresh() => _ = RefreshAsync();
    internal async Task RefreshAsync()
    {
        if (_cancellationToken.IsCancellationRequested) return;
        // If refresh 1 is still awaiting devices when refresh 2 starts, the version becomes 2 and
        // refresh 1 later returns without touching the controls.
        var version = ++_refreshVersion;
        // Cleared before the await so CanStart is false while the check runs.
        _available = false;
        _details.Visibility = Toggle.IsOn ? Visibility.Visible : Visibility.Collapsed;
        Changed?.Invoke();
        if (!Toggle.IsOn) return;
        _devices.IsEnabled = false;
        _refresh.IsEnabled = false;
        _status.Text = Text("CaptureCameraChecking");
        _status.Visibility = Visibility.Visible;
        try
        {
            var list = await CaptureCameraAccess.ReadDevicesAsync(_cancellationToken);
            if (!IsCurrent(version)) return;
            // Rebuilding only on change keeps the user's open selection steady across refreshes
            // that find the same devices.
            if (!_hasCatalog || !_catalog.SequenceEqual(list))
            {
                _updatingDevices = true;
                try { PopulateDevices(_devices, list, SelectionID, _text); }
                finally { _updatingDevices = false; }
            }
            _catalog = list;
            _hasCatalog = true;
            UpdateAvailability();
        }
        catch (OperationCanceledException) when (_cancellationToken.IsCancellationRequested) { }
        catch (Exception exception) when (CaptureMediaPrivacy.IsDeviceException(exception))
        {
            if (IsCurrent(version))
            {
                // With no catalog, the finally block leaves the combo disabled.
                _hasCatalog = false;
                _available = false;
                _status.Text = Text(CaptureMediaPrivacy.IsPermissionDenied(exception)
                    ? "CaptureCameraPermission" : "CaptureCameraUnavailable");
                Changed?.Invoke();
            }
        }
        finally
        {
            // Only the latest refresh re-enables the controls, so an older one cannot unlock them
            // while a newer one is pending.
            if (IsCurrent(version))
            {
                _devices.IsEnabled = _hasCatalog;
                _refresh.IsEnabled = true;
            }
        }
    }

    private bool IsCurrent(int version) =>
        version == _refreshVersion && !_cancellationToken.IsCancellationRequested;

    /// <summary>
    /// Re-reads the privacy block without enumerating again; skipped during a refresh, when the
    /// combo is disabled, or before any catalog exists.
    /// </summary>
    internal void RecheckPermission()
    {
        if (Toggle.IsOn && _devices.IsEnabled && _hasCatalog) UpdateAvailability();
    }

    private void UpdateAvailability()
    {
        var blocked = CaptureMediaPrivacy.IsCameraBlocked();
        var selection = SelectionID;
        // With SelectionID null, two listed cameras make it available; with SelectionID "X" not
        // listed, it is unavailable.
        var available = selection is null
            ? _catalog.Count > 0
            : _catalog.Any(device => string.Equals(device.ID, selection, StringComparison.OrdinalIgnoreCase));
        _available = available && !blocked;
        // Tells "no cameras at all" apart from "the chosen camera is missing".
        var unavailable = _catalog.Count == 0 ? "CaptureMediaDeviceNone" : "CaptureCameraUnavailable";
        _status.Text = blocked ? Text("CaptureCameraPermission") :
            _available ? string.Empty : Text(unavailable);
        _status.Visibility = _status.Text.Length == 0 ? Visibility.Collapsed : Visibility.Visible;
        Changed?.Invoke();
    }

    internal static void PopulateDevices(
        ComboBox picker,
        IReadOnlyList<CaptureCameraDevice> list,
        string? selectedID,
        Func<string, object[], string> text)
    {
        picker.Items.Clear();
        // Prefers the device flagged as default, else the only device when exactly one exists; a
        // single unflagged "Cam A" still gives a named default label.
        var defaultName = list.FirstOrDefault(device => device.IsDefault)?.Name;
        if (defaultName is null && list.Count == 1) defaultName = list[0].Name;
        var defaultItem = new ComboBoxItem
        {
            Content = defaultName is null
                ? text("CaptureMediaDeviceDefault", Array.Empty<object>())
                : text("CaptureMediaDeviceDefaultNamed", new object[] { defaultName }),
            IsEnabled = list.Count > 0
        };
        picker.Items.Add(defaultItem);
        // A null selectedID selects the default item; otherwise the ID is matched
        // case-insensitively below.
        var selected = selectedID is null ? defaultItem : null;
        foreach (var device in list)
        {
            var item = new ComboBoxItem { Content = device.Name, Tag = device.ID };
            picker.Items.Add(item);
            if (string.Equals(device.ID, selectedID, StringComparison.OrdinalIgnoreCase))
                selected = item;
        }
        // The stored ID matched no device, so a disabled placeholder carrying that ID is shown and
        // selected instead of silently switching cameras.
        if (selected is null)
        {
            var unavailable = new ComboBoxItem
            {
                Content = text("CaptureMediaDeviceDisconnected", Array.Empty<object>()),
                Tag = selectedID,
                IsEnabled = false
            };
            selected = unavailable;
            picker.Items.Add(selected);
        }
        picker.SelectedItem = selected;
    }

    private string Text(string key, params object[] args) => _text(key, args);
}
