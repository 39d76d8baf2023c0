/*
 * Builds the microphone part of the capture settings: a toggle, plus a details panel with a device
 * combo box, a refresh button, status text and a link to the microphone privacy settings. Refresh
 * reads the device catalog and rebuilds the combo only when the catalog's structure changed.
 * UpdateAvailability then records, through CanStart and the Changed event, whether the chosen
 * microphone can be used. A null SelectionID means "follow the system default"; a saved ID that is
 * no longer present stays selected as a disabled "disconnected" entry.
 */
using System;
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using ValteVik.Windows.Services;

namespace ValteVik.Windows;

internal sealed class CaptureMicrophonePicker {
    /// <summary>
    /// Localizer taking a resource key and format arguments; every visible string goes through
    /// Text.
    /// </summary>
    private readonly Func<string, object[], string> _text;
    private readonly StackPanel _details = new() { Spacing = 5, Visibility = Visibility.Collapsed };
    private readonly ComboBox _devices = new() { HorizontalAlignment = HorizontalAlignment.Stretch };
    private readonly TextBlock _status = new() { FontSize = 11, TextWrapping = TextWrapping.Wrap };
    private readonly HyperlinkButton _privacy = new() { NavigateUri = new Uri("ms-settings:privacy-microphone") };
    /// <summary>
    /// Starts empty, and _hasCatalog starts false, so the first successful read always rebuilds the
    /// combo.
    /// </summary>
    private RecordingMicrophones _catalog = new([], false, null);
    /// <summary>
    /// True while the combo is rebuilt, so programmatic selection does not overwrite SelectionID.
    /// </summary>
    private bool _refreshing;
    /// <summary>
    /// Result of the last availability check; it is forced false when reading devices fails.
    /// </summary>
    private bool _available;
    private bool _hasCatalog;
    internal CaptureMicrophonePicker(RecordingCaptureOptions defaults, Func<string, object[], string> text) {
        _text = text;
        SelectionID = defaults.MicrophoneDeviceID;
        Toggle = new ToggleSwitch { IsOn = defaults.RecordsMicrophone, OnContent = null, OffContent = null, MinWidth = 0 };
        AutomationProperties.SetName(_devices, Text("CaptureMediaDeviceChoose", Text("CaptureMicrophone")));
        AutomationProperties.SetAutomationId(Toggle, "CaptureMicrophoneToggle");
        AutomationProperties.SetAutomationId(_devices, "CaptureMicrophoneDevice");
        AutomationProperties.SetAutomationId(_status, "CaptureMicrophoneStatus");
        _privacy.Content = Text("CaptureMicrophonePrivacySettings");
        var refresh = new Button { Content = Text("CaptureRefreshDevices") };
        refresh.Click += (_, _) => Refresh();
        var row = new Grid { ColumnSpacing = 6 };
        row.ColumnDefinitions.Add(new() { Width = new GridLength(1, GridUnitType.Star) });
        row.ColumnDefinitions.Add(new() { Width = GridLength.Auto });
        row.Children.Add(_devices);
        row.Children.Add(refresh);
        Grid.SetColumn(refresh, 1);
        _details.Children.Add(row);
        _details.Children.Add(_status);
        _details.Children.Add(_privacy);
        Toggle.Toggled += (_, _) => Refresh();
        // The default item has no Tag, so choosing it sets SelectionID to null, which means
        // following the system default.
        _devices.SelectionChanged += (_, _) => {
            if (_refreshing || _devices.SelectedItem is not ComboBoxItem item) return;
            SelectionID = item.Tag as string;
            UpdateAvailability();
        };
        Refresh();
    }
    internal ToggleSwitch Toggle { get; }
    internal UIElement Details => _details;
    internal string? SelectionID { get; private set; }
    /// <summary>
    /// Always true while the microphone is off; otherwise it depends on the last check.
    /// </summary>
    internal bool CanStart => !Toggle.IsOn || _available;
    internal event Action? Changed;
    /// <summary>Refreshes only while the selection follows the system default device.</summary>
    internal void RefreshIfDefaultDevice() { if (SelectionID is null) Refresh(); }
    /// <summary>
    /// Hides the details when the toggle is off, reads devices when it is on, and rebuilds the list
    /// only when needed; Changed is raised on every path.
    /// </summary>
    internal void Refresh() {
        _details.Visibility = Toggle.IsOn ? Visibility.Visible : Visibility.Collapsed;
        if (!Toggle.IsOn) {
            Changed?.Invoke();
            return;
        }
        RecordingMicrophones catalog;
        try {
            catalog = RecordingMicrophone.ReadDevices();
        } catch (Exception error) when (CaptureMediaPrivacy.IsDeviceException(error)) {
            // Clearing _hasCatalog forces a full rebuild on the next successful read; the status
            // distinguishes a permission denial from other device errors.
            _hasCatalog = _available = _devices.IsEnabled = false;
            _status.Text = Text(CaptureMediaPrivacy.IsPermissionDenied(error)
                ? "CaptureMicrophonePermission"
                : "CaptureMicrophoneUnavailable");
            _status.Visibility = Visibility.Visible;
            Changed?.Invoke();
            return;
        }
        // Compares the default flag, the default name and the device list element by element; when
        // nothing differs, the existing items and selection are kept and only availability is
        // recomputed.
        var structureChanged = !_hasCatalog || _catalog.HasDefault != catalog.HasDefault
            || _catalog.DefaultName != catalog.DefaultName
            || !_catalog.Devices.SequenceEqual(catalog.Devices);
        _catalog = catalog;
        _hasCatalog = _devices.IsEnabled = true;
        if (!structureChanged) {
            UpdateAvailability();
            return;
        }
        _refreshing = true;
        try {
            _devices.Items.Clear();
            // The default entry is disabled when the catalog reports no default device.
            var defaultItem = new ComboBoxItem {
                Content = _catalog.DefaultName is { } name
                    ? Text("CaptureMediaDeviceDefaultNamed", name)
                    : Text("CaptureMediaDeviceDefault"),
                IsEnabled = _catalog.HasDefault,
            };
            _devices.Items.Add(defaultItem);
            ComboBoxItem? selected = SelectionID is null ? defaultItem : null;
            foreach (var device in _catalog.Devices) {
                var item = new ComboBoxItem { Content = device.Name, Tag = device.ID };
                _devices.Items.Add(item);
                // IDs match case-insensitively; if several match, the last one wins.
                if (string.Equals(device.ID, SelectionID, StringComparison.OrdinalIgnoreCase))
                    selected = item;
            }
            // A saved ID missing from the catalog is kept as a disabled entry whose Tag is that
            // ID, so the user's choice survives until a new one is made.
            if (selected is null) {
                selected = new() { Content = Text("CaptureMediaDeviceDisconnected"), Tag = SelectionID, IsEnabled = false };
                _devices.Items.Add(selected);
            }
            _devices.SelectedItem = selected;
        } finally {
            _refreshing = false;
        }
        UpdateAvailability();
    }

    /// <summary>
    /// Asks CaptureMicrophoneAccess for a reason key; null means usable, so the status text is
    /// cleared and hidden.
    /// </summary>
    private void UpdateAvailability() {
        var reason = CaptureMicrophoneAccess.UnavailableReason(_catalog, SelectionID);
        _available = reason is null;
        _status.Text = reason is null ? string.Empty : Text(reason);
        _status.Visibility = reason is null ? Visibility.Collapsed : Visibility.Visible;
        Changed?.Invoke();
    }
    private string Text(string key, params object[] args) => _text(key, args);
}
