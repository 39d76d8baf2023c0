/*
 * Provides the viewport menu and tab handling for the browser capture window. The viewport is
 * automatic when `_viewport` is null, or a preset or custom CSS size otherwise.
 * `BrowserViewport.Fit` fits it into `BrowserPageHost`, and `ApplyViewportLayout` sizes, positions
 * and scales the active tab's WebView2 to match, then refreshes its page snapshot. Each tab pairs
 * a `TabViewItem` with a WebView2 hosted in `BrowserPageHost`, and the item's `Tag` points back to
 * the `BrowserTab`. Selection changes update view visibility and move the page bridge, and may
 * record a tab-switch step. `_closed` makes every entry point return once `CloseAllTabs` has run.
 */
using Microsoft.UI;
using Microsoft.UI.Input;
using Microsoft.UI.Text;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using ValteVik.Contracts;
using ValteVik.Windows.Project;
using ValteVik.Windows.Settings;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using global::Windows.Foundation;
using global::Windows.System;
using global::Windows.UI;
using Microsoft.Web.WebView2.Core;

namespace ValteVik.Windows;

public sealed partial class BrowserCaptureWindow : Window
{
    private readonly BrowserWindowPreferenceStore _browserWindowPreferences = new(null);
    private readonly SolidColorBrush _browserRecordBrush = new(Color.FromArgb(0xFF, 0x3B, 0x93, 0xF7));
    private readonly SolidColorBrush _browserPauseBrush = new(Color.FromArgb(0xFF, 0xFF, 0x56, 0x3C));
    /// <summary>
    /// Cancelled and disposed in `CloseAllTabs`, so it marks the end of the window's lifetime for
    /// any work tied to it.
    /// </summary>
    private readonly CancellationTokenSource _browserLifetime = new();
    private BrowserCaptureDraft _draft = new();
    private readonly Dictionary<Guid, TextBlock> _browserStepTitles = [];
    /// <summary>
    /// Starts completed, so awaiting it before any snapshot has been started returns at once.
    /// </summary>
    private Task _snapshotWork = Task.CompletedTask;
    /// <summary>
    /// Each preset value, with null for automatic, is paired with its radio item so `SetViewport`
    /// can re-check the matching entry.
    /// </summary>
    private readonly List<(BrowserViewport? Value, RadioMenuFlyoutItem Item)> _viewportChoices = [];

    /// <summary>
    /// Builds the menu in this order: automatic entry, separator, five presets, separator, then a
    /// custom entry that opens a dialog.
    /// </summary>
    private void InitializeViewportControls()
    {
        BrowserViewportLabel.Text = Text("BrowserViewportTitle");
        ToolTipService.SetToolTip(BrowserViewportMenu, Text("BrowserViewportHelp"));

        var flyout = new MenuFlyout();
        AddViewportChoice("BrowserViewportAuto", null, flyout);
        flyout.Items.Add(new MenuFlyoutSeparator());
        AddViewportChoice("BrowserViewportDesktop", BrowserViewport.Desktop, flyout);
        AddViewportChoice("BrowserViewportCompactDesktop", BrowserViewport.CompactDesktop, flyout);
        AddViewportChoice("BrowserViewportLaptop", BrowserViewport.Laptop, flyout);
        AddViewportChoice("BrowserViewportTablet", BrowserViewport.Tablet, flyout);
        AddViewportChoice("BrowserViewportPhone", BrowserViewport.Phone, flyout);
        flyout.Items.Add(new MenuFlyoutSeparator());
        var customItem = new MenuFlyoutItem { Text = Text("BrowserViewportCustom") };
        // A click handler cannot await, so the dialog task is discarded.
        customItem.Click += (_, _) => _ = ChooseCustomViewportAsync();
        flyout.Items.Add(customItem);
        BrowserViewportMenu.Flyout = flyout;

        // `XamlRoot` is only available once the element is in the tree, so the DPI subscription
        // waits for `Loaded`.
        BrowserRoot.Loaded += (_, _) =>
        {
            // `Loaded` can fire again, and this guard keeps the `Changed` handler from being added
            // twice.
            if (_viewportRoot is not null)
            {
                return;
            }
            var currentRoot = BrowserRoot.XamlRoot;
            if (currentRoot is null)
            {
                return;
            }
            _viewportRoot = currentRoot;
            // The starting scale is stored so that later `Changed` events which leave the scale
            // unchanged are ignored.
            _viewportRasterizationScale = currentRoot.RasterizationScale;
            currentRoot.Changed += ViewportRasterizationChanged;
        };
        RefreshViewport();
    }

    private void AddViewportChoice(string key, BrowserViewport? value, MenuFlyout list)
    {
        // A preset label shows the text with its size, for example "Laptop  W × H", while the
        // automatic entry shows only its text.
        var label = value is null ? Text(key) : Text(key) + "  " + FormatSize(value.Value);
        var item = new RadioMenuFlyoutItem
        {
            Text = label,
            GroupName = "BrowserViewport",
            IsChecked = value is null
        };
        AutomationProperties.SetAutomationId(item, key);
        item.Click += (_, _) => SetViewport(value);
        list.Items.Add(item);
        _viewportChoices.Add((value, item));
    }

    private void SetViewport(BrowserViewport? value)
    {
        // Returns without change when the value is the same, when a saved capture exists, or when
        // the viewport is locked.
        if (_viewport == value || _savedCapture is not null || BrowserViewportLocked)
        {
            return;
        }
        _viewport = value;
        foreach (var (choice, item) in _viewportChoices)
        {
            // A custom size that compares unequal to every preset leaves no item checked.
            item.IsChecked = choice == value;
        }
        RefreshViewport();
    }

    private void ViewportRasterizationChanged(XamlRoot sender, XamlRootChangedEventArgs _)
    {
        // `XamlRoot.Changed` also fires for size and visibility changes, so only a real change of
        // scale goes on to refresh.
        if (_closed || _viewportRasterizationScale == sender.RasterizationScale)
        {
            return;
        }
        // The same logical viewport occupies a completely different number of
        // physical pixels after crossing DPI monitors and must be re-presented.
        _viewportRasterizationScale = sender.RasterizationScale;
        // Only the active tab is refreshed. `AppliedViewport` is left alone here because the CSS
        // layout has not changed.
        if (ActiveTab is { } tab)
        {
            RefreshPageSnapshot(tab);
        }
    }

    private void ReleaseViewport()
    {
        if (_viewportRoot is not null)
        {
            // Unsubscribing stops the root from calling back into a closed window.
            _viewportRoot.Changed -= ViewportRasterizationChanged;
        }
        _viewportRoot = null;
    }

    private void BrowserPageHost_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        RefreshViewport();
        CheckBrowserVideoBounds();
    }

    private BrowserViewportLayout? CurrentLayout()
    {
        // A null `_viewport` asks `Fit` for the automatic size. The result is nullable, and every
        // caller handles a null layout.
        return BrowserViewport.Fit(BrowserPageHost.ActualWidth, BrowserPageHost.ActualHeight, _viewport);
    }

    private void RefreshViewport()
    {
        if (_closed)
        {
            return;
        }
        // Clips to the host bounds so a positioned or scaled view cannot draw outside the page
        // area.
        BrowserPageClip.Rect = new Rect(0, 0, BrowserPageHost.ActualWidth, BrowserPageHost.ActualHeight);
        // The label shows the fitted CSS size, which in automatic mode follows the host size. It
        // falls back to the chosen viewport, and to the Auto text when both are null.
        var cssSize = CurrentLayout()?.CssSize ?? _viewport;
        var label = cssSize is null ? Text("BrowserViewportAuto") : FormatSize(cssSize.Value);
        BrowserViewportMenu.Content = label;
        AutomationProperties.SetName(BrowserViewportMenu, Text("BrowserViewportTitle") + " " + label);
        if (ActiveTab is { } tab)
        {
            ApplyViewportLayout(tab);
        }
    }

    private void ApplyViewportLayout(BrowserCaptureWindow.BrowserTab tab)
    {
        var layout = CurrentLayout();
        // Skipping an unchanged layout keeps repeated size events from re-rendering snapshots.
        if (layout is not { } resolved || tab.AppliedViewport == resolved)
        {
            return;
        }
        tab.View.Width = resolved.CssSize.Width;
        tab.View.Height = resolved.CssSize.Height;
        // Places the frame's origin inside the host, which uses Canvas positioning.
        Canvas.SetLeft(tab.View, resolved.Frame.X);
        Canvas.SetTop(tab.View, resolved.Frame.Y);
        // WebView2 renders in device pixels at its measured size. Add the
        // logical scale only when a large viewport exceeds the available
        // surface; never use the logical scale as though it were CSS zoom.
        tab.View.RenderTransform = resolved.Scale < 1
            ? new ScaleTransform { ScaleX = resolved.Scale, ScaleY = resolved.Scale }
            : null;
        // Recording the applied layout makes later refreshes no-ops until the fit changes.
        tab.AppliedViewport = resolved;
        RefreshPageSnapshot(tab);
    }

    private async Task ChooseCustomViewportAsync()
    {
        // Reuses the shared dialog, which must hold a `StackPanel`, and adds the inputs to it.
        var controls = Dialog.Content as StackPanel;
        if (controls is null)
        {
            return;
        }

        // The initial size is the current viewport, or else the automatic fit of the host. When
        // `Fit` returns null it is `Desktop`, and when the host has no positive size it is
        // `Laptop`.
        var initial = _viewport ?? (BrowserPageHost.ActualWidth is > 0 and var width
            && BrowserPageHost.ActualHeight is > 0 and var height
            ? BrowserViewport.Fit(width, height, null)?.CssSize ?? BrowserViewport.Desktop
            : BrowserViewport.Laptop);

        var widthBox = new NumberBox
        {
            Header = Text("BrowserViewportWidth"),
            Minimum = BrowserViewport.MinimumDimension,
            Maximum = BrowserViewport.MaximumDimension,
            Value = initial.Width,
            SpinButtonPlacementMode = NumberBoxSpinButtonPlacementMode.Inline,
            SmallChange = 20,
            LargeChange = 100
        };
        AutomationProperties.SetName(widthBox, Text("BrowserViewportWidth"));
        var heightBox = new NumberBox
        {
            Header = Text("BrowserViewportHeight"),
            Minimum = BrowserViewport.MinimumDimension,
            Maximum = BrowserViewport.MaximumDimension,
            Value = initial.Height,
            SpinButtonPlacementMode = NumberBoxSpinButtonPlacementMode.Inline,
            SmallChange = 20,
            LargeChange = 100
        };
        AutomationProperties.SetName(heightBox, Text("BrowserViewportHeight"));
        // Stays hidden until Apply rejects the input, and hides again as soon as either number is
        // edited.
        var error = new TextBlock
        {
            Foreground = CaptureControlColor("TextFillColorSecondaryBrush"),
            TextWrapping = TextWrapping.WrapWholeWords,
            Width = 308,
            Visibility = Visibility.Collapsed
        };
        // An assertive live region makes screen readers announce the error at once.
        AutomationProperties.SetLiveSetting(error, AutomationLiveSetting.Assertive);

        widthBox.ValueChanged += (_, _) => error.Visibility = Visibility.Collapsed;
        heightBox.ValueChanged += (_, _) => error.Visibility = Visibility.Collapsed;

        controls.Children.Add(widthBox);
        controls.Children.Add(heightBox);
        controls.Children.Add(error);
        Dialog.DefaultButton = ContentDialogButton.Primary;
        Dialog.PrimaryButtonText = Text("BrowserViewportApply");
        Dialog.IsPrimaryButtonEnabled = true;
        Dialog.Title = Text("BrowserViewportTitle");

        async void apply(ContentDialog dialog, ContentDialogButtonClickEventArgs args)
        {
            if (_closed)
            {
                return;
            }
            // The deferral keeps the dialog waiting until validation finishes, whichever path
            // returns.
            var deferral = args.GetDeferral();
            try
            {
                var viewport = BrowserViewport.normalized((int)widthBox.Value, (int)heightBox.Value);
                if (viewport is null)
                {
                    // Cancelling keeps the dialog open so the error can be read and corrected.
                    args.Cancel = true;
                    error.Text = Text("BrowserViewportInvalid");
                    error.Visibility = Visibility.Visible;
                    return;
                }
                // `SetViewport` may still ignore this value if the viewport is locked or a saved
                // capture exists, but the dialog closes either way.
                SetViewport(viewport);
            }
            finally
            {
                deferral.Complete();
            }
        }

        // The handler is attached only for this showing and detached in `finally`, so later uses
        // of the shared dialog never run it.
        dialogAttach(apply);
        try
        {
            await ShowDialogAsync();
        }
        finally
        {
            detach();
        }

        void detach()
        {
            Dialog.PrimaryButtonClick -= apply;
        }

        void dialogAttach(TypedEventHandler<ContentDialog, ContentDialogButtonClickEventArgs> handler)
        {
            Dialog.PrimaryButtonClick += handler;
        }
    }

    private static string FormatSize(BrowserViewport viewport)
    {
        // Invariant digits keep the label the same under any UI culture, so 1280 and 800 give
        // "1280 × 800".
        return Number(viewport.Width) + " × " + Number(viewport.Height);
    }

    private static string Number(int value)
    {
        return value.ToString(CultureInfo.InvariantCulture);
    }

    internal BrowserCaptureWindow(
        Window owner,
        Func<string, object[], string> text,
        string language,
        Func<BrowserCapturePublication, Task<string>> saveProject,
        Func<SavedCaptureProject, BrowserCaptureOutput, bool, string, Task<bool>> openSavedProject)
    {
        _text = text;
        _language = language;
        _saveProject = saveProject;
        _openSavedProject = openSavedProject;
        // Runs `InitializeComponent` first because the initializers below touch named XAML
        // elements.
        InitializeComponent();
        InitializeViewportControls();
        InitializeBrowserRecordingControls();
        InitializeBrowserVideoControls();
        Title = Text("LibraryBrowser");
        BrowserAddressBox.PlaceholderText = Text("BrowserAddress");
        AutomationProperties.SetName(BrowserAddressBox, BrowserAddressBox.PlaceholderText);
        BrowserStartTitle.Text = Text("BrowserNewTab");
        BrowserStartDetail.Text = Text("BrowserIntro");
        BrowserDemoButton.Content = Text("BrowserOpenDemo");
        Label(BrowserBack, Text("BrowserBack"));
        Label(BrowserForward, Text("BrowserForward"));
        Label(BrowserAddTabButton, Text("BrowserNewTab"));
        Keyboard(VirtualKey.T, () => AddTab(focusAddress: true), VirtualKeyModifiers.Control);
        Keyboard(VirtualKey.L, FocusAddress, VirtualKeyModifiers.Control);
        Keyboard(VirtualKey.R, ReloadOrStop, VirtualKeyModifiers.Control);
        Keyboard(VirtualKey.W, CloseSelectedTabOrWindow, VirtualKeyModifiers.Control);
        // Both Tab shortcuts are told apart only by their modifier set: Ctrl moves forward and
        // Ctrl+Shift moves back.
        Keyboard(VirtualKey.Tab, () => CycleTab(1), VirtualKeyModifiers.Control);
        Keyboard(VirtualKey.Tab, () => CycleTab(-1), VirtualKeyModifiers.Control | VirtualKeyModifiers.Shift);
        InitializeBrowserWindowLayout(owner);
        // Setting `Cancel` keeps the window open whenever `CanCloseCaptureBrowser` refuses.
        AppWindow.Closing += (_, e) => e.Cancel = !CanCloseCaptureBrowser();
        // Closing the window releases every tab and viewport resource through `CloseAllTabs`.
        Closed += (_, _) => CloseAllTabs();
        AddTab();
    }

    /// <summary>
    /// Null when nothing is selected or when `ReleaseTab` has already cleared the item's `Tag`.
    /// </summary>
    private BrowserTab? ActiveTab => (BrowserTabs.SelectedItem as TabViewItem)?.Tag as BrowserTab;
    private string Text(string key, params object[] args) => _text(key, args);

    private void AddTab(Uri? target = null, bool focusAddress = false, bool foreground = true)
    {
        if (_closed) return;
        // The view starts collapsed, and `Tab_SelectionChanged` shows it only once it has a page
        // or is loading.
        var view = new WebView2 { Visibility = Visibility.Collapsed };
        var item = new TabViewItem { Header = Text("BrowserNewTab"), IsClosable = true, Width = 172 };
        AutomationProperties.SetAutomationId(item, "BrowserTab" + (++_nextTabId).ToString(CultureInfo.InvariantCulture));
        // A foreground tab suppresses one selection step, so opening it is not also recorded as a
        // tab switch. Background tabs are not selected here, so they need no suppression.
        var tab = new BrowserTab(item, view) { SuppressNextSelectionStep = foreground };
        AttachLinkTabGesture(tab);
        item.Tag = tab;
        UpdateTabTitle(tab);
        BrowserPageHost.Children.Add(view);
        BrowserTabs.TabItems.Add(item);
        if (foreground) BrowserTabs.SelectedItem = item;
        // Navigation starts without being awaited, and the address box is focused only for a blank
        // foreground tab.
        if (target is not null) _ = NavigateAsync(tab, target, null, null);
        else if (foreground && focusAddress) FocusAddress();
    }

    private void AttachLinkTabGesture(BrowserTab tab)
    {
        var view = tab.View;
        // `handledEventsToo` makes these handlers run even when the WebView2 marks the pointer
        // events handled.
        view.AddHandler(UIElement.PointerPressedEvent, new PointerEventHandler((_, args) =>
        {
            // Ignores input when this tab is not active or its view has been replaced since the
            // handler was attached.
            if (!ReferenceEquals(ActiveTab, tab) || !ReferenceEquals(tab.View, view))
            {
                return;
            }
            global::Microsoft.UI.Input.PointerPointProperties properties = args
                .GetCurrentPoint(view)
                .Properties;
            // A middle press, or a left press with Ctrl, is tracked as a new-tab gesture, stamped
            // with the page sequence and tick count. Other presses are tracked as false.
            tab.LinkTabOpening.TrackPointer(tab.PageSequence, Environment.TickCount64,
                properties.IsMiddleButtonPressed ||
                (properties.IsLeftButtonPressed &&
                 args.KeyModifiers.HasFlag(VirtualKeyModifiers.Control)));
        }), handledEventsToo: true);
        view.AddHandler(UIElement.PointerReleasedEvent, new PointerEventHandler((_, args) =>
        {
            if (!ReferenceEquals(ActiveTab, tab) || !ReferenceEquals(tab.View, view))
            {
                return;
            }
            if (args.GetCurrentPoint(view).Properties.PointerUpdateKind
                == global::Microsoft.UI.Input.PointerUpdateKind.MiddleButtonReleased)
            {
                // A middle-button release is tracked as a new-tab gesture as well.
                tab.LinkTabOpening.TrackPointer(tab.PageSequence, Environment.TickCount64, true);
            }
        }), handledEventsToo: true);
    }

    private void Tab_SelectionChanged(object sender, SelectionChangedEventArgs _)
    {
        if (_closed) return;
        var active = ActiveTab;
        if (!ReferenceEquals(_previousActiveTab, active))
        {
            // A gesture belongs to the view/page in which it began. It must
            // never steer the next normal activation into a duplicate.
            _previousActiveTab?.LinkTabOpening.Clear();
            ClearPageSnapshots();
        }
        // Only the active tab's view can be visible, and only when it is not marked for recreation
        // and has a page or is loading.
        foreach (var item in BrowserTabs.TabItems.OfType<TabViewItem>())
            if (item.Tag is BrowserTab tab)
                tab.View.Visibility = ReferenceEquals(tab, active) && !tab.RecreateView && (tab.HasPage || tab.Loading)
                    ? Visibility.Visible
                    : Visibility.Collapsed;
        // Counts as a switch only when a different tab was active before and the new one did not
        // come from a foreground `AddTab`. For example, clicking tab B while A is active records a
        // step, but opening a new tab does not.
        var switchedTab = active is not null && !active.SuppressNextSelectionStep
            && _previousActiveTab is not null && !ReferenceEquals(_previousActiveTab, active);
        if (active is not null)
        {
            // The suppression applies to one selection only.
            active.SuppressNextSelectionStep = false;
        }
        // The previous tab is detached from the page bridge before the new one is attached.
        SyncPageBridge(_previousActiveTab, null);
        _previousActiveTab = active;
        RefreshActiveTab();
        // A tab that needs a reload after a failure pauses recording and skips attaching the
        // bridge.
        if (active?.ReloadAfterFailure == true && _draft.IsRecording)
        {
            PauseBrowserRecording();
            RefreshBrowserRecordingControls();
            return;
        }
        CaptureStep? step = switchedTab && active is not null
            ? RecordNavigation("BrowserStepSwitchTab", NavigationTabLabel(active), _draft.RecordingRevision)
            : null;
        SyncPageBridge(active, step);
    }

    private void AddTab_Click(object sender, RoutedEventArgs _) => AddTab(focusAddress: true);

    private void CloseTab_Requested(TabView sender, TabViewTabCloseRequestedEventArgs args)
    {
        if (args.Tab.Tag is BrowserTab tab) CloseTab(tab);
    }

    private void CloseSelectedTabOrWindow()
    {
        // Closes the window instead of a tab, if allowed, when only one tab remains.
        if (BrowserTabs.TabItems.Count > 1 && ActiveTab is { } tab) CloseTab(tab);
        else if (CanCloseCaptureBrowser()) Close();
    }

    private void CloseTab(BrowserTab tab)
    {
        var index = BrowserTabs.TabItems.IndexOf(tab.Item);
        // A negative index means the tab is already gone, so a second close of the same tab does
        // nothing.
        if (index < 0 || _closed) return;
        if (ReferenceEquals(ActiveTab, tab))
        {
            // Closing the last tab first adds a blank one so a tab always stays selected.
            // Otherwise the left neighbour is selected, or index 1 when closing the first tab,
            // which becomes index 0 after removal.
            if (BrowserTabs.TabItems.Count == 1) AddTab(focusAddress: true);
            else BrowserTabs.SelectedIndex = index > 0 ? index - 1 : 1;
        }
        BrowserTabs.TabItems.Remove(tab.Item);
        ReleaseTab(tab);
    }

    private void ReleaseTab(BrowserTab tab)
    {
        // Marks the tab closed before detaching anything, then clears `Tag` so `ActiveTab` no
        // longer resolves to it.
        tab.Closed = true;
        ResetPageBridgeDocument(tab);
        tab.PageReceiver = null;
        tab.Item.Tag = null;
        BrowserPageHost.Children.Remove(tab.View);
        CloseBrowserView(tab.View);
    }

    private void CloseAllTabs()
    {
        // Set first so handlers triggered during teardown return early.
        _closed = true;
        _browserLifetime.Cancel();
        _browserLifetime.Dispose();
        ReleaseBrowserVideo();
        ReleaseViewport();
        ClearPageSnapshots();
        // A snapshot array is taken before the tab items are cleared.
        foreach (var tab in BrowserTabs.TabItems.OfType<TabViewItem>().Select(item => item.Tag).OfType<BrowserTab>().ToArray())
            ReleaseTab(tab);
        BrowserTabs.TabItems.Clear();
        _environment = null;
    }

    private void CycleTab(int direction)
    {
        var count = BrowserTabs.TabItems.Count;
        // Adding `count` keeps the operand non-negative. With three tabs, index 0 and direction -1
        // give (0+3-1)%3 = 2, wrapping to the last tab.
        if (count > 1) BrowserTabs.SelectedIndex = (BrowserTabs.SelectedIndex + count + direction) % count;
    }

    private void FocusAddress()
    {
        // Text is selected only when focus actually moved to the box.
        if (BrowserAddressBox.Focus(FocusState.Programmatic)) BrowserAddressBox.SelectAll();
    }
    private void Address_TextChanged(object sender, TextChangedEventArgs _)
    { if (!_updatingAddress && ActiveTab is { } tab) { tab.Address = BrowserAddressBox.Text; tab.EditedAddress = true; } }
    private async void Address_KeyDown(object sender, KeyRoutedEventArgs e)
    {
        if (e.Key != VirtualKey.Enter || ActiveTab is not { } tab) return;
        e.Handled = true;
        var target = BrowserAddress.FromAddressBar(BrowserAddressBox.Text);
        // An unparsable address only stores a status key, which `RefreshActiveTab` then shows.
        if (target is null) { tab.Status = "BrowserInvalidAddress"; RefreshActiveTab(); return; }
        // Passes the recording revision so typed navigation can be recorded, unlike demo
        // navigation, which passes null.
        await NavigateAsync(tab, target, null, _draft.RecordingRevision);
    }

    private async void Demo_Click(object sender, RoutedEventArgs e)
    {
        if (ActiveTab is { } tab) await OpenBrowserDemoAsync(tab);
    }

    private async Task OpenBrowserDemoAsync(BrowserTab tab)
    {
        using var resource = typeof(BrowserCaptureWindow).Assembly.GetManifestResourceStream("ValteVik.BrowserCaptureDemo.html");
        // A missing embedded resource shows a status instead of navigating.
        if (resource is null)
        {
            tab.Status = "BrowserDemoUnavailable";
            RefreshActiveTab();
            return;
        }
        using var reader = new StreamReader(resource);
        // The demo page language follows the interface language, with English for any language not
        // listed.
        var language = RecordingSpeechLanguages.ForInterfaceLanguage(_language) switch
        {
            RecordingSpeechLanguage.SimplifiedChinese => "zh-Hans",
            RecordingSpeechLanguage.Japanese => "ja",
            _ => "en"
        };
        // The placeholder is replaced with ordinal comparison, and the page is loaded from HTML
        // with no target URI.
        var html = reader.ReadToEnd().Replace("__VALTEVIK_DEMO_LANGUAGE__", language, StringComparison.Ordinal);
        await NavigateAsync(tab, null, html, null);
    }
}
