/*
 * Shows a borderless, non-activating tool window in a bottom corner of the display where the
 * newest capture was taken. It stacks up to three cards for recent screenshots and adds one
 * collapsed row for the rest, which opens a separate gallery window built from the same cards.
 * Every card action (edit, copy, save, share, rotate, drag out, Notion, preferences) goes through
 * Editor. A single _sharing flag lets only one such action run at a time: each action sets it,
 * awaits the editor, then calls EndPreviewTransfer, which clears it and replays any rebuild
 * requested meanwhile through _showLatestAfterTransfer and _previewNeedsRefresh. A user close only
 * hides the window, while ClosePreviews sets _closingPreviews so the real close goes through and
 * later calls return early.
 */
using System.Collections.ObjectModel;
using ValteVik.Contracts;
using ValteVik.Windows.Export;
using ValteVik.Windows.Settings;
using System.Threading.Tasks;
using Windows.ApplicationModel.DataTransfer;
using Windows.Graphics;
using Windows.Storage;
using Windows.System;
using Windows.UI;
using Microsoft.UI;
using Microsoft.UI.Text;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using WinRT.Interop;

namespace ValteVik.Windows;

// A separate frameless tool surface for the latest saved screenshots of this project.
internal sealed partial class FloatingScreenshotPreviewWindow : Window
{
    /// <summary>
    /// Shared static brushes reused by every card, the gallery and the quick look window.
    /// </summary>
    private static readonly SolidColorBrush Canvas = new(Color.FromArgb(255, 241, 239, 236));
    private static readonly SolidColorBrush White = new(Color.FromArgb(255, 255, 255, 255));
    private static readonly SolidColorBrush Hover = new(Color.FromArgb(201, 0, 0, 0));
    private static readonly SolidColorBrush Outline = new(Color.FromArgb(255, 195, 190, 184));

    /// <summary>
    /// Step ids dismissed from the floating stack. ShowLatest trims it to ids still in RecentSteps,
    /// and DismissAsync closes the editor once it covers every recent step.
    /// </summary>
    private readonly HashSet<Guid> _dismissed = [];
    /// <summary>
    /// Copy-reply pills currently in the visual tree, added on Loaded and removed on Unloaded, so
    /// RefreshSharingAccess can retitle them when Editor.CanCopyPreviewReply changes.
    /// </summary>
    private readonly HashSet<Button> _copyReplyButtons = [];
    /// <summary>
    /// Persists a preference and returns a status message, or null for none; SetPreferenceAsync
    /// shows the result on the card.
    /// </summary>
    private readonly Func<ScreenshotPreviewPreference, string?> _savePreferences;
    private readonly ScreenshotReplyFileTransfer _fileTransfer;
    /// <summary>
    /// Takes a resource key and format arguments and returns display text; every lookup goes
    /// through Text.
    /// </summary>
    private readonly Func<string, object[], string> _text;
    private ScreenshotPreviewPreference _preferences;
    private enum ScreenshotFileAction { QuickLook, Reveal, OpenWith, Mail }
    private Window? _gallery;
    /// <summary>
    /// True while a share, open, rotate, Notion or drag action runs. Other actions return early
    /// while it is set, and only EndPreviewTransfer clears it after one of them (the drag handler
    /// also cancels a new drag while it is set).
    /// </summary>
    private bool _sharing;
    /// <summary>
    /// Asks EndPreviewTransfer for a redraw, for changes that happened while _sharing blocked an
    /// immediate ShowLatest.
    /// </summary>
    private bool _previewNeedsRefresh;
    /// <summary>
    /// Set when ShowLatest is called during a transfer so EndPreviewTransfer calls it once
    /// afterwards; HidePreviews clears it so a hidden window is not shown again.
    /// </summary>
    private bool _showLatestAfterTransfer;
    /// <summary>
    /// Once true the window is really closing: the Closing handler lets the close through and entry
    /// points return early. Nothing resets it.
    /// </summary>
    private bool _closingPreviews;
    /// <summary>
    /// Last capture-exclusion state that the native call confirmed for this window's handle.
    /// </summary>
    private bool _excludedFromRecording;
    private Window? _quickLook;
    private ItemsRepeater? _galleryRepeater;
    /// <summary>
    /// Collection bound to the gallery repeater; UpdateGallery inserts new cards at its front
    /// instead of replacing it while the older cards are unchanged.
    /// </summary>
    private ObservableCollection<ScreenshotReplyPreviewSource>? _gallerySteps;
    private TextBlock? _galleryCount;

    public ScreenshotReplyWindow Editor { get; }
    public Window? Gallery => _gallery;
    public bool IsTransferring => _sharing;
    /// <summary>
    /// Preview steps queried from the editor's preview project manifest on every access, so each
    /// read reflects the manifest at that moment.
    /// </summary>
    private CaptureStep[] RecentSteps =>
        ValteVik.Windows.Project.ScreenshotLibraryQuery
            .PreviewSteps(Editor.PreviewProject.Manifest.Steps);

    /// <summary>
    /// Builds a tool-window presenter without border, title bar, resizing, minimizing or
    /// maximizing, applies the pin preference as always-on-top and keeps the window out of task
    /// switchers. Nothing is shown until ShowLatest.
    /// </summary>
    public FloatingScreenshotPreviewWindow(
        ScreenshotReplyWindow editor,
        Func<string, object[], string> text,
        ScreenshotPreviewPreference preferences,
        Func<ScreenshotPreviewPreference, string?> savePreferences,
        ScreenshotReplyFileTransfer fileTransfer)
    {
        Editor = editor;
        _text = text;
        _preferences = preferences;
        _savePreferences = savePreferences;
        _fileTransfer = fileTransfer;
        Title = Text("ScreenshotFloatingPreview");
        var presenter = OverlappedPresenter.CreateForToolWindow();
        presenter.SetBorderAndTitleBar(false, false);
        presenter.IsResizable = false;
        presenter.IsMinimizable = false;
        presenter.IsMaximizable = false;
        presenter.IsAlwaysOnTop = _preferences.IsPinned;
        AppWindow.SetPresenter(presenter);
        AppWindow.IsShownInSwitchers = false;
        // Close requests from outside become HidePreviews, so the window and its state survive;
        // only ClosePreviews, which sets _closingPreviews first, lets the close proceed.
        AppWindow.Closing += (_, e) =>
        {
            if (_closingPreviews)
            {
                return;
            }

            e.Cancel = true;
            HidePreviews();
        };
    }

    /// <summary>
    /// Returns early while closing or when already in the requested state. _excludedFromRecording
    /// changes only if the native call reports success, so a failed attempt is tried again on the
    /// next call with the same value.
    /// </summary>
    internal void SetRecordingCaptureExclusion(bool exclude)
    {
        if (_closingPreviews || _excludedFromRecording == exclude)
        {
            return;
        }

        var handle = WindowNative.GetWindowHandle(this);
        var applied = exclude
            ? Services.WindowCaptureProtection.TryExcludeFromCapture(handle)
            : Services.WindowCaptureProtection.TryAllowCapture(handle);
        if (applied)
        {
            _excludedFromRecording = exclude;
        }
    }

    /// <summary>
    /// Rebuilds the whole stack, then places and sizes the window for the current preview count.
    /// During a transfer it only records that a rebuild is wanted.
    /// </summary>
    public void ShowLatest()
    {
        if (_closingPreviews)
        {
            return;
        }
        if (_sharing)
        {
            _showLatestAfterTransfer = true;
            return;
        }

        var recent = RecentSteps;
        // Forgets dismissals for steps no longer listed, then keeps the rest in RecentSteps order.
        _dismissed.IntersectWith(recent.Select(step => step.Id));
        var previews = recent.Where(step => !_dismissed.Contains(step.Id)).ToArray();
        // With no recent steps, or all of them dismissed, the window and the gallery are hidden
        // instead.
        if (previews.Length == 0)
        {
            HidePreviews();
            return;
        }

        // recent is non-empty here because previews is. Placement follows the newest step by
        // CapturedAt even if that step was dismissed, and the monitor is picked from the top-left
        // point of its display frame.
        var latest = recent.MaxBy(step => step.CapturedAt)!;
        var display = DisplayFor(latest.DisplayFrame);
        var work = WindowPlacement.ScreenWorkArea(display);
        var hwnd = WindowNative.GetWindowHandle(this);
        WindowPlacement.MoveToDisplay(AppWindow, display, work);
        // The layout is fitted in logical units (work area divided by DPI scale) and scaled back
        // to physical pixels. With scale 1.5, a layout 300 units wide becomes 450 pixels and the
        // 18-unit inset becomes 27.
        var scale = Services.WindowCaptureProtection.GetWindowDpiScale(hwnd);
        var layout = ScreenshotPreviewLayout.Fit(
            work.Width / scale,
            work.Height / scale,
            previews.Length);
        var width = (int)Math.Round(layout.Width * scale);
        var height = (int)Math.Round(layout.Height * scale);
        var inset = (int)Math.Round(18 * scale);
        // Bottom-left or bottom-right corner of the work area, inset on both axes. With work.X 0,
        // work.Width 1920, window width 450 and inset 27, left = 1920 - 450 - 27 = 1443.
        var left = _preferences.OnLeft ? work.X + inset : work.X + work.Width - width - inset;
        var point = new PointInt32(left, work.Y + work.Height - height - inset);
        AppWindow.MoveAndResize(new RectInt32(
            point.X,
            point.Y,
            width,
            height));
        var cards = new StackPanel { Spacing = 10 };
        AutomationProperties.SetName(cards, Title);
        // Only the first three previews get full cards. With 5 previews, 3 cards are built and one
        // OlderStack row reads a count of 2, with previews[3] as its thumbnail.
        foreach (var step in previews.Take(3))
        {
            cards.Children.Add(Card(
                ScreenshotReplyPreviewSource.Capture(Editor.PreviewProject, step),
                layout.Width,
                layout.CardHeight,
                this));
        }

        var older = previews.Length - 3;
        if (older > 0)
        {
            cards.Children.Add(OlderStack(previews[3], older, layout.Width));
        }

        // Content is replaced on every call, so old cards unload and their copy-reply buttons
        // leave _copyReplyButtons through Unloaded.
        Content = cards;
        // ShowNoActivate avoids activating the floating tool surface.
        AppWindow.Show(false);
        // An open gallery gets the full recent list, including steps dismissed from this stack.
        if (_gallery?.AppWindow.IsVisible == true)
        {
            UpdateGallery(recent);
        }
    }

    /// <summary>
    /// Hides both windows and drops a show that was queued for the end of a transfer; dismissals
    /// are kept.
    /// </summary>
    public void HidePreviews()
    {
        _showLatestAfterTransfer = false;
        AppWindow.Hide();
        _gallery?.AppWindow.Hide();
    }

    /// <summary>
    /// The pin applies to the presenter at once. The side and the pin icon are baked into the
    /// cards, so a visible window is rebuilt, or marked for rebuild during a transfer.
    /// </summary>
    public void ApplyPreferences(ScreenshotPreviewPreference preference)
    {
        _preferences = preference;
        if (AppWindow.Presenter is OverlappedPresenter presenter)
        {
            presenter.IsAlwaysOnTop = preference.IsPinned;
        }
        if (AppWindow.IsVisible)
        {
            if (_sharing)
            {
                _previewNeedsRefresh = true;
                return;
            }
            ShowLatest();
        }
    }

    /// <summary>
    /// Retitles every loaded copy-reply pill after sharing access changes.
    /// </summary>
    public void RefreshSharingAccess()
    {
        var title = CopyReplyTitle();
        foreach (var button in _copyReplyButtons)
        {
            button.Content = title;
            AutomationProperties.SetName(button, title);
        }
    }

    /// <summary>
    /// Without copy-reply access the plain title is passed as an argument to the
    /// ScreenshotProFeature text.
    /// </summary>
    private string CopyReplyTitle()
    {
        var title = Text("ScreenshotCopyReply");
        return Editor.CanCopyPreviewReply
            ? title
            : Text("ScreenshotProFeature", title);
    }

    /// <summary>
    /// The flag is set before any window closes, so this window's Closing handler does not cancel.
    /// Each child window's Closed handler then clears its own field, and a second call does
    /// nothing.
    /// </summary>
    public void ClosePreviews()
    {
        if (_closingPreviews)
        {
            return;
        }
        _closingPreviews = true;
        _quickLook?.Close();
        _gallery?.Close();
        Close();
    }

    /// <summary>
    /// Two thin bars, 40 and then 20 units narrower than the cards (at least 1 unit wide), sit
    /// above a button that shows the first hidden step's thumbnail, the count of hidden steps and a
    /// chevron, and opens the gallery.
    /// </summary>
    private FrameworkElement OlderStack(CaptureStep step, int count, double width)
    {
        var stack = new StackPanel { Spacing = 1, Height = 54 };
        foreach (var depth in new[] { 40, 20 })
        {
            stack.Children.Add(new Microsoft.UI.Xaml.Controls.Border
            {
                Height = 3,
                Width = Math.Max(1, width - depth),
                Background = Outline,
                CornerRadius = new CornerRadius(3),
                HorizontalAlignment = HorizontalAlignment.Center,
            });
        }

        var title = Text("ScreenshotOlderExpand", count);
        var button = Button(title, () =>
        {
            ShowGallery();
            return Task.CompletedTask;
        });
        AutomationProperties.SetHelpText(button, Text("ScreenshotPreviewGallery"));
        button.Height = 44;
        button.HorizontalAlignment = HorizontalAlignment.Stretch;
        button.HorizontalContentAlignment = HorizontalAlignment.Stretch;
        button.CornerRadius = new CornerRadius(12);
        var content = new Grid { ColumnSpacing = 10 };
        content.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(44) });
        content.ColumnDefinitions.Add(new ColumnDefinition());
        content.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        var thumbnail = new Image { Height = 29, Stretch = Stretch.UniformToFill };
        LoadPreviewImage(thumbnail, ScreenshotReplyPreviewSource.Capture(Editor.PreviewProject, step), 44, 29);
        content.Children.Add(new Microsoft.UI.Xaml.Controls.Border
        {
            Child = thumbnail,
            Background = Canvas,
            CornerRadius = new CornerRadius(5),
        });
        var label = new TextBlock
        {
            Text = title,
            FontSize = 12,
            FontWeight = FontWeights.SemiBold,
            TextTrimming = TextTrimming.CharacterEllipsis,
            VerticalAlignment = VerticalAlignment.Center,
        };
        Grid.SetColumn(label, 1);
        content.Children.Add(label);
        var chevron = new FontIcon { Glyph = "\uE8A7", FontSize = 11 };
        Grid.SetColumn(chevron, 2);
        content.Children.Add(chevron);
        button.Content = content;
        stack.Children.Add(button);
        return stack;
    }

    /// <summary>
    /// Builds one card for both the floating stack (owner is this) and the gallery (owner is the
    /// gallery window). The whole image is a button that reopens the editor for the step, and the
    /// action overlay shows only while the pointer is over the card. owner is passed to share and
    /// file actions and checked for visibility in drag and quick look.
    /// </summary>
    private FrameworkElement Card(
        ScreenshotReplyPreviewSource source,
        double width,
        double height,
        Window owner)
    {
        var step = source.Step;
        var mainPreview = owner == this;
        var project = Editor.PreviewProject;
        var image = new Image { Stretch = Stretch.UniformToFill };
        LoadPreviewImage(image, source, width, height);
        var root = new Grid { Background = Canvas };
        var status = new TextBlock
        {
            Foreground = White,
            FontSize = 10,
            TextTrimming = TextTrimming.CharacterEllipsis,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Bottom,
            MaxWidth = width / 2,
        };
        Button? open = null;
        open = Button(Text("ScreenshotPreviewEdit"), () => OpenStepAsync(step.Id, status));
        // The step id in "D" format (hyphenated GUID) gives each card its own automation id.
        AutomationProperties.SetAutomationId(open, $"ScreenshotPreview-{step.Id:D}");
        open.Content = image;
        open.Background = null;
        open.BorderThickness = new(0);
        open.Padding = new(0);
        open.HorizontalAlignment = HorizontalAlignment.Stretch;
        open.VerticalAlignment = VerticalAlignment.Stretch;
        open.HorizontalContentAlignment = HorizontalAlignment.Stretch;
        open.VerticalContentAlignment = VerticalAlignment.Stretch;
        root.Children.Add(open);
        // The dimming border ignores hit tests, and the overlay grid has no background, so clicks
        // on empty overlay areas reach the image button beneath.
        var actions = new Grid { Visibility = Visibility.Collapsed };
        actions.Children.Add(new Microsoft.UI.Xaml.Controls.Border { Background = Hover, IsHitTestVisible = false });
        var toolbar = new StackPanel { Spacing = 7, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
        toolbar.Children.Add(Pill(Text("ScreenshotPreviewCopy"), () => ShareAsync(owner, source, ScreenshotPreviewAction.Copy, status)));
        toolbar.Children.Add(Pill(Text("ScreenshotPreviewSave"), () => ShareAsync(owner, source, ScreenshotPreviewAction.Save, status)));
        Button? copyReply = null;
        // Copy-reply is offered only when the project has more than one step. Its title is read
        // again on each Loaded because access can change between building the card and showing it,
        // which matters for gallery cards realized later.
        if (project.Manifest.Steps.Count > 1)
        {
            copyReply = Pill(CopyReplyTitle(), () => ShareAsync(owner, source, ScreenshotPreviewAction.CopyReply, status));
            copyReply.Loaded += (_, _) =>
            {
                _copyReplyButtons.Add(copyReply);
                var title = CopyReplyTitle();
                copyReply.Content = title;
                AutomationProperties.SetName(copyReply, title);
            };
            copyReply.Unloaded += (_, _) => _copyReplyButtons.Remove(copyReply);
            toolbar.Children.Add(copyReply);
        }
        actions.Children.Add(toolbar);
        actions.Children.Add(status);
        // The bottom corners hold edit and share icons on every card.
        actions.Children.Add(Icon(
            "\uE70F",
            "ScreenshotPreviewEdit",
            () => OpenStepAsync(step.Id, status),
            HorizontalAlignment.Left,
            VerticalAlignment.Bottom));
        actions.Children.Add(Icon(
            "\uE72D",
            "ScreenshotPreviewShare",
            () => ShareAsync(owner, source, ScreenshotPreviewAction.Share, status),
            HorizontalAlignment.Right,
            VerticalAlignment.Bottom));
        // Dismiss and pin act on the floating stack's own state, so gallery cards leave them out.
        if (mainPreview)
        {
            actions.Children.Add(Icon(
                "\uE711",
                "ScreenshotPreviewDismiss",
                () => DismissAsync(step.Id),
                HorizontalAlignment.Left,
                VerticalAlignment.Top));
            actions.Children.Add(Icon(
                _preferences.IsPinned ? "\uE840" : "\uE77A",
                "ScreenshotPreviewPin",
                () => SetPreferenceAsync(
                    _preferences with { IsPinned = !_preferences.IsPinned },
                    status),
                HorizontalAlignment.Right,
                VerticalAlignment.Top));
        }

        root.Children.Add(actions);
        // The shortcuts are scoped to the image button: Space opens quick look, Ctrl+C copies and
        // Ctrl+S saves.
        Keyboard(open, VirtualKey.Space, VirtualKeyModifiers.None, () => OpenPreviewFileAsync(owner, source, ScreenshotFileAction.QuickLook, status));
        Keyboard(open, VirtualKey.C, VirtualKeyModifiers.Control, () => ShareAsync(owner, source, ScreenshotPreviewAction.Copy, status));
        Keyboard(open, VirtualKey.S, VirtualKeyModifiers.Control, () => ShareAsync(owner, source, ScreenshotPreviewAction.Save, status));
        // Dragging the image stages a file and hands it to the drop target; see ConnectFileDrag.
        ConnectFileDrag(owner, open, actions, status, source);
        root.PointerEntered += (_, _) => actions.Visibility = Visibility.Visible;
        root.PointerExited += (_, _) => actions.Visibility = Visibility.Collapsed;
        root.ContextFlyout = CardMenu(owner, source, status);
        return new Microsoft.UI.Xaml.Controls.Border
        {
            Child = root,
            Width = width,
            Height = height,
            CornerRadius = new CornerRadius(15),
            BorderBrush = Outline,
            BorderThickness = new(1),
        };

        // ScopeOwner limits the shortcut to focus inside target, and Handled stops the key press
        // from going further once the action starts.
        void Keyboard(Button target, VirtualKey key, VirtualKeyModifiers modifiers, Func<Task> action)
        {
            var accelerator = new KeyboardAccelerator
            {
                Key = key,
                Modifiers = modifiers,
                ScopeOwner = target,
            };
            accelerator.Invoked += async (_, args) =>
            {
                args.Handled = true;
                await action();
            };
            target.KeyboardAccelerators.Add(accelerator);
        }
    }

    /// <summary>
    /// Decoding waits for Loaded, so gallery cards that are never realized load nothing. The
    /// handler stays attached and runs again on every later Loaded of the same image.
    /// </summary>
    private static void LoadPreviewImage(
        Image image,
        ScreenshotReplyPreviewSource source,
        double width,
        double height) =>
        image.Loaded += async (_, _) =>
            await ScreenshotPreviewImages.LoadCardAsync(image, source, width, height);

    /// <summary>
    /// Builds the right-click menu. Pin, the side choices, Hide and Close appear only on the
    /// floating stack. Enabled state is set on Opening because _sharing may change after the menu
    /// is built; ToggleMenuFlyoutItem derives from MenuFlyoutItem, so the side toggles are
    /// included.
    /// </summary>
    private MenuFlyout CardMenu(
        Window owner,
        ScreenshotReplyPreviewSource source,
        TextBlock status)
    {
        var menu = new MenuFlyout();
        var step = source.StepId;
        bool mainPreview = owner == this;
        MenuItem(menu, "ScreenshotPreviewEdit", () => OpenStepAsync(step, status));
        if (mainPreview)
        {
            MenuItem(
                menu,
                _preferences.IsPinned ? "ScreenshotUnpinMenu" : "ScreenshotPinMenu",
                () => SetPreferenceAsync(
                    _preferences with { IsPinned = !_preferences.IsPinned },
                    status));
        }

        MenuItem(menu, "ScreenshotRotateLeft", () => RotateLeftAsync(source, status));
        if (mainPreview)
        {
            menu.Items.Add(new MenuFlyoutSeparator());
            Preference("ScreenshotPreviewLeft", true);
            Preference("ScreenshotPreviewRight", false);
            menu.Items.Add(new MenuFlyoutSeparator());
        }

        MenuItem(menu, "ScreenshotPreviewCopy", () => ShareAsync(owner, source, ScreenshotPreviewAction.Copy, status));
        MenuItem(menu, "ScreenshotSavePng", () => ShareAsync(owner, source, ScreenshotPreviewAction.Save, status));
        MenuItem(menu, "ScreenshotPreviewShare", () => ShareAsync(owner, source, ScreenshotPreviewAction.Share, status));
        // The Notion item is built by hand so the editor can adjust it each time the menu opens.
        var notion = new MenuFlyoutItem { Text = Text("NotionReplyMenu") };
        notion.Click += async (_, _) => await OpenNotionPublishAsync(owner, source);
        menu.Items.Add(notion);
        MenuItem(menu, "ScreenshotQuickLook", () => OpenPreviewFileAsync(owner, source, ScreenshotFileAction.QuickLook, status));
        menu.Items.Add(new MenuFlyoutSeparator());
        MenuItem(menu, "ScreenshotRevealFile", () => OpenPreviewFileAsync(owner, source, ScreenshotFileAction.Reveal, status));
        MenuItem(menu, "ScreenshotOpenWith", () => OpenPreviewFileAsync(owner, source, ScreenshotFileAction.OpenWith, status));
        MenuItem(menu, "ScreenshotOpenMail", () => OpenPreviewFileAsync(owner, source, ScreenshotFileAction.Mail, status));
        if (mainPreview)
        {
            menu.Items.Add(new MenuFlyoutSeparator());
            // Hide hides only this window and records no dismissal; Close dismisses this card's
            // step.
            MenuItem(menu, "ScreenshotPreviewHide", () =>
            {
                AppWindow.Hide();
                return Task.CompletedTask;
            });
            MenuItem(menu, "ScreenshotPreviewClose", () => DismissAsync(step));
        }

        menu.Opening += (_, _) =>
        {
            Editor.PresentNotionReplyAction(notion);
            foreach (var item in menu.Items.OfType<MenuFlyoutItem>())
            {
                item.IsEnabled = !_sharing;
            }
        };
        return menu;

        // Adds an item whose click awaits the action; the action's own _sharing check decides
        // whether anything happens.
        void MenuItem(MenuFlyout target, string key, Func<Task> action)
        {
            var item = new MenuFlyoutItem { Text = Text(key) };
            item.Click += async (_, _) => await action();
            target.Items.Add(item);
        }

        // Checked when the saved side matches onLeft. A click only saves a copy with OnLeft set;
        // _preferences itself changes only when ApplyPreferences is called.
        void Preference(string key, bool onLeft)
        {
            var item = new ToggleMenuFlyoutItem
            {
                Text = Text(key),
                IsChecked = _preferences.OnLeft == onLeft,
            };
            item.Click += async (_, _) => await SetPreferenceAsync(
                _preferences with { OnLeft = onLeft },
                status);
            menu.Items.Add(item);
        }
    }

    /// <summary>
    /// Synchronous, but returns a Task so it fits the action delegates; a null result clears the
    /// status text.
    /// </summary>
    private Task SetPreferenceAsync(ScreenshotPreviewPreference preference, TextBlock status)
    {
        status.Text = _savePreferences(preference) ?? string.Empty;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Ignored during a transfer. When every recent step has been dismissed the editor closes with
    /// saving; otherwise the stack is rebuilt without this step.
    /// </summary>
    private async Task DismissAsync(Guid step)
    {
        if (_sharing)
        {
            return;
        }
        _dismissed.Add(step);
        if (RecentSteps.All(value => _dismissed.Contains(value.Id)))
        {
            await Editor.CloseSavingAsync();
        }
        else
        {
            ShowLatest();
        }
    }

    /// <summary>
    /// The finally block clears _sharing even when the editor throws. The source is passed on so
    /// EndPreviewTransfer rebuilds when the card's source is no longer current.
    /// </summary>
    private async Task ShareAsync(
        Window owner,
        ScreenshotReplyPreviewSource source,
        ScreenshotPreviewAction action,
        TextBlock status)
    {
        if (_sharing)
        {
            return;
        }
        _sharing = true;
        try
        {
            status.Text = await Editor.ShareFromPreviewAsync(owner, source, action);
        }
        finally
        {
            EndPreviewTransfer(source);
        }
    }

    /// <summary>
    /// A false result from the editor means the step's delivery changed, so the card shows a
    /// message and a rebuild is queued for the end of the transfer.
    /// </summary>
    private async Task OpenStepAsync(Guid step, TextBlock status)
    {
        if (_sharing)
        {
            return;
        }
        _sharing = true;
        try
        {
            if (!await Editor.ReopenReplyEditorAsync(step))
            {
                status.Text = Text("ScreenshotDeliveryChanged");
                _previewNeedsRefresh = true;
            }
        }
        finally
        {
            EndPreviewTransfer();
        }
    }

    /// <summary>
    /// Runs the Notion publish flow under the same _sharing guard as the other card actions.
    /// </summary>
    private async Task OpenNotionPublishAsync(
        Window owner,
        ScreenshotReplyPreviewSource source)
    {
        if (_sharing)
        {
            return;
        }
        _sharing = true;
        try
        {
            await Editor.ShowNotionPublishAsync(source, owner);
        }
        finally
        {
            EndPreviewTransfer(source);
        }
    }

    /// <summary>
    /// Both pending flags are read and cleared before the closing check, so no request outlives a
    /// close. A stale source forces a refresh. The main window is rebuilt when a show was queued or
    /// it is visible and needs refreshing; otherwise only a visible gallery is updated. ShowLatest
    /// updates a visible gallery itself.
    /// </summary>
    private void EndPreviewTransfer(ScreenshotReplyPreviewSource? source = null)
    {
        _sharing = false;
        var refreshPreview = _previewNeedsRefresh;
        refreshPreview |= source is not null && !source.IsCurrent;
        bool showLatest = _showLatestAfterTransfer;
        _previewNeedsRefresh = _showLatestAfterTransfer = false;
        if (_closingPreviews)
        {
            return;
        }
        if (showLatest || (refreshPreview && AppWindow.IsVisible))
        {
            ShowLatest();
        }
        else if (refreshPreview && _gallery?.AppWindow.IsVisible == true)
        {
            UpdateGallery(RecentSteps);
        }
    }

    /// <summary>
    /// The title becomes both the content and the automation name, so callers that later replace
    /// Content keep an accessible name.
    /// </summary>
    private static Button Button(string title, Func<Task> execute)
    {
        var button = new Button { Content = title };
        AutomationProperties.SetName(button, title);
        button.Click += async (_, _) => await execute();
        return button;
    }

    private static Button Pill(string title, Func<Task> execute)
    {
        var button = Button(title, execute);
        button.Background = White;
        button.Foreground = Hover;
        button.FontWeight = FontWeights.SemiBold;
        button.FontSize = 12;
        button.Height = 26;
        button.Padding = new(13, 0, 13, 0);
        button.CornerRadius = new(13);
        return button;
    }

    /// <summary>
    /// The localized title becomes the tooltip and automation name while the content is swapped for
    /// a glyph, and the pill's fixed 27 by 27 size makes it square.
    /// </summary>
    private Button Icon(
        string glyph,
        string key,
        Func<Task> execute,
        HorizontalAlignment horizontal,
        VerticalAlignment vertical)
    {
        var title = Text(key);
        var button = Pill(title, execute);
        button.Content = new FontIcon { Glyph = glyph, FontSize = 12 };
        button.Width = 27;
        button.Height = 27;
        button.Padding = new(0);
        button.Margin = new(9);
        button.HorizontalAlignment = horizontal;
        button.VerticalAlignment = vertical;
        ToolTipService.SetToolTip(button, title);
        return button;
    }

    /// <summary>
    /// Truncates the region's top-left to whole pixels and uses the primary display when that point
    /// lies on no display.
    /// </summary>
    private static DisplayArea DisplayFor(LogicalRect region) =>
        DisplayArea.GetFromPoint(
            new PointInt32((int)region.X, (int)region.Y),
            DisplayAreaFallback.Primary);

    private string Text(string key, params object[] args) => _text(key, args);

    /// <summary>
    /// stagedPath links DragStarting and DropCompleted for one card. DragStarting takes a deferral,
    /// sets _sharing and stages a file asynchronously. If a payload is attached, _sharing stays set
    /// until DropCompleted keeps or discards the file and ends the transfer; otherwise the drag is
    /// cancelled, any staged file is discarded and the transfer ends at once.
    /// </summary>
    private void ConnectFileDrag(
        Window owner,
        Button source,
        Grid actions,
        TextBlock status,
        ScreenshotReplyPreviewSource card)
    {
        string? stagedPath = null;
        source.CanDrag = true;
        source.DragStarting += async (_, args) =>
        {
            if (_sharing)
            {
                args.Cancel = true;
                return;
            }
            var deferral = args.GetDeferral();
            _sharing = true;
            var hasTransferPayload = false;
            try
            {
                // A null prepared value means nothing was staged; the editor's message is shown
                // either way.
                var (prepared, message) = await Editor.PreparePreviewFileAsync(card, _fileTransfer);
                status.Text = message;
                if (prepared is null)
                {
                    return;
                }
                stagedPath = prepared.Value;
                var file = await StorageFile.GetFileFromPathAsync(stagedPath);
                // The file can finish staging after this preview was hidden or removed.
                if (_closingPreviews || !source.IsLoaded || !owner.AppWindow.IsVisible)
                {
                    return;
                }
                // The currency check runs only after the file load and the visibility test.
                prepared.RequireCurrent();
                args.AllowedOperations = DataPackageOperation.Copy;
                args.Data.RequestedOperation = DataPackageOperation.Copy;
                args.Data.Properties.Title = file.Name;
                args.Data.SetStorageItems([file], readOnly: true);
                actions.Visibility = Visibility.Collapsed;
                source.Opacity = 0.74;
                hasTransferPayload = true;
            }
            catch (ScreenshotReplyDeliveryChangedException)
            {
                // When the step's delivery changed during staging, the editor reopens for that
                // step.
                await Editor.ReopenAfterPreviewSourceChangedAsync(card.StepId);
            }
            catch (OperationCanceledException) { }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or System.Runtime.InteropServices.COMException or InvalidOperationException)
            {
                status.Text = Text("ScreenshotExportFailed");
            }
            finally
            {
                if (!hasTransferPayload)
                {
                    // Cancel is set before the deferral completes, so the drag source sees the
                    // cancellation.
                    args.Cancel = true;
                    if (stagedPath is not null)
                    {
                        var abandonedPath = stagedPath;
                        _fileTransfer.Discard(abandonedPath);
                    }

                    stagedPath = null;
                }
                deferral.Complete();
                // On success the transfer stays open and DropCompleted ends it instead.
                if (!hasTransferPayload)
                {
                    EndPreviewTransfer(card);
                }
            }
        };
        source.DropCompleted += (_, args) =>
        {
            // Nothing was staged, or it was already discarded when the drag was cancelled.
            if (stagedPath is not { } path)
            {
                return;
            }
            // A None result means no target accepted the file, so it is discarded; any other
            // result keeps it for the recipient.
            if (args.DropResult == DataPackageOperation.None)
            {
                _fileTransfer.Discard(path);
            }
            else
            {
                _fileTransfer.KeepForRecipient(path);
            }

            stagedPath = null;
            source.Opacity = 1;
            EndPreviewTransfer(card);
        };
    }

    public Window? QuickLook => _quickLook;

    /// <summary>
    /// A rotation that changed the image queues a refresh, and EndPreviewTransfer also refreshes
    /// when the source went stale.
    /// </summary>
    private async Task RotateLeftAsync(ScreenshotReplyPreviewSource source, TextBlock status)
    {
        if (_sharing)
        {
            return;
        }
        _sharing = true;
        try
        {
            var (changed, message) = await Editor.RotatePreviewLeftAsync(source);
            status.Text = message;
            _previewNeedsRefresh |= changed;
        }
        finally
        {
            EndPreviewTransfer(source);
        }
    }

    /// <summary>
    /// Decodes the preview bytes and stops if the previews are closing or owner was hidden
    /// meanwhile. It then checks that the preview is current, rejects an image with zero width or
    /// height, and replaces any open quick look window.
    /// </summary>
    private async Task ShowQuickLookAsync(PreparedScreenshotPreview<byte[]> preview, Window owner)
    {
        var image = await ScreenshotPreviewImages.DecodeAsync(preview.Value);
        if (_closingPreviews || !owner.AppWindow.IsVisible)
        {
            return;
        }
        preview.RequireCurrent();
        if (image.PixelWidth <= 0 || image.PixelHeight <= 0)
        {
            throw new InvalidDataException("The screenshot preview has no image.");
        }
        _quickLook?.Close();
        var window = new Window { Title = Text("ScreenshotQuickLook") };
        _quickLook = window;
        // The field is cleared only if it still points at this window, so closing an older window
        // after it was replaced keeps the newer one.
        window.Closed += (_, _) =>
        {
            if (_quickLook == window)
            {
                _quickLook = null;
            }
        };
        var pixels = new Image { Source = image, Stretch = Stretch.Fill };
        AutomationProperties.SetName(pixels, window.Title);
        var canvas = new Microsoft.UI.Xaml.Controls.Canvas { Background = Canvas };
        canvas.Children.Add(pixels);
        var scrollViewer = new ScrollViewer
        {
            Content = canvas,
            HorizontalScrollMode = ScrollMode.Enabled,
            VerticalScrollMode = ScrollMode.Enabled,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
        };
        var layout = new ScreenshotCanvasScrollLayout(scrollViewer, canvas, pixels);
        var bounds = new LogicalRect(0, 0, image.PixelWidth, image.PixelHeight);
        // Starts at 3, the level the fit button restores; Zoom stores a new level and re-arranges
        // around an optional anchor.
        var zoom = 3;
        var tools = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 6,
            Margin = new(12, 8, 12, 0),
            HorizontalAlignment = HorizontalAlignment.Center,
        };
        var smaller = new Button { Content = Text("ScreenshotZoomOut") };
        var fit = new Button { Content = Text("ScreenshotZoomFit") };
        var larger = new Button { Content = Text("ScreenshotZoomIn") };
        tools.Children.Add(smaller);
        tools.Children.Add(fit);
        tools.Children.Add(larger);
        var content = new Grid { Background = Canvas };
        content.RowDefinitions.Add(new() { Height = GridLength.Auto });
        content.RowDefinitions.Add(new());
        content.Children.Add(tools);
        Grid.SetRow(scrollViewer, 1);
        content.Children.Add(scrollViewer);

        void Zoom(
            int requested,
            LogicalPoint? anchor = null)
        {
            zoom = requested;
            Arrange(anchor);
        }

        void Arrange(LogicalPoint? anchor = null)
        {
            layout.Arrange(bounds, zoom, anchor);
            // A button is disabled when stepping in its direction would return the same level,
            // meaning the limit is reached.
            smaller.IsEnabled = zoom != ValteVik.Windows.Project.ScreenshotCanvasViewport.AdjustZoom(zoom, -1);
            fit.IsEnabled = zoom != 3;
            larger.IsEnabled = zoom != ValteVik.Windows.Project.ScreenshotCanvasViewport.AdjustZoom(zoom, 1);
        }
        smaller.Click += (_, _) => Zoom(ValteVik.Windows.Project.ScreenshotCanvasViewport.AdjustZoom(zoom, -1));
        fit.Click += (_, _) => Zoom(3);
        larger.Click += (_, _) => Zoom(ValteVik.Windows.Project.ScreenshotCanvasViewport.AdjustZoom(zoom, 1));
        scrollViewer.SizeChanged += (_, _) => Arrange();
        // Capture before ScrollViewer can pan.
        canvas.AddHandler(
            UIElement.PointerWheelChangedEvent,
            new PointerEventHandler((_, args) =>
            {
                if (layout.ReadZoomWheel(args, true) is (var value, var anchor))
                {
                    Zoom(ValteVik.Windows.Project.ScreenshotCanvasViewport.AdjustZoom(zoom, value), anchor);
                }
            }),
            handledEventsToo: true);
        // Standard dialog dismissal.
        var escape = new KeyboardAccelerator { Key = VirtualKey.Escape };
        escape.Invoked += (_, args) =>
        {
            args.Handled = true;
            window.Close();
        };
        content.KeyboardAccelerators.Add(escape);
        window.Content = content;
        Arrange();
        var display = DisplayArea.GetFromWindowId(owner.AppWindow.Id, DisplayAreaFallback.Primary);
        var work = WindowPlacement.ScreenWorkArea(display);
        var scale = Services.WindowCaptureProtection.GetWindowDpiScale(WindowNative.GetWindowHandle(owner));
        // 800 by 560 logical units scaled by the owner's DPI and capped to the work area: with
        // scale 1.25 the window is 1000 by 700 pixels, centred on the owner's display.
        var width = Math.Min(work.Width, (int)Math.Round(800 * scale));
        var height = Math.Min(work.Height, (int)Math.Round(560 * scale));
        WindowPlacement.MoveToDisplay(window.AppWindow, display, work);
        window.AppWindow.MoveAndResize(new RectInt32(
            work.X + (work.Width - width) / 2,
            work.Y + (work.Height - height) / 2,
            width,
            height));
        // Unlike the floating stack, quick look takes focus, so Escape reaches its accelerator.
        window.Activate();
    }

    /// <summary>
    /// Creates the gallery on first use or after it was closed, fills it with RecentSteps and
    /// activates it. Nothing opens during a transfer or while closing.
    /// </summary>
    private void ShowGallery()
    {
        if (_sharing || _closingPreviews)
        {
            return;
        }
        if (_gallery is null)
        {
            CreateGallery();
        }
        UpdateGallery(RecentSteps);
        _gallery!.Activate();
    }

    /// <summary>
    /// The gallery is 930 by 530 logical units scaled to pixels, capped to the work area minus an
    /// 18-unit inset per side and kept at least 1 pixel. At scale 1 on a 1920 by 1040 work area
    /// that is 930 by 530, and cardWidth = 930 - 40 - 16 = 874, clamped to 280. The 40 matches the
    /// repeater's 20-unit margin on both sides.
    /// </summary>
    private void CreateGallery()
    {
        var gallery = new Window { Title = Text("ScreenshotPreviewGallery") };
        var display = DisplayArea.GetFromWindowId(AppWindow.Id, DisplayAreaFallback.Primary);
        var work = WindowPlacement.ScreenWorkArea(display);
        var hwnd = WindowNative.GetWindowHandle(this);
        var scale = Services.WindowCaptureProtection.GetWindowDpiScale(hwnd);
        var inset = (int)Math.Round(18 * scale);
        var width = Math.Min(Math.Max(1, work.Width - 2 * inset), (int)Math.Round(930 * scale));
        var height = Math.Min(Math.Max(1, work.Height - 2 * inset), (int)Math.Round(530 * scale));
        var cardWidth = Math.Clamp(width / scale - 40 - 16, 1, 280);
        const int cardHeight = 184;
        var repeater = new ItemsRepeater
        {
            Layout = new UniformGridLayout
            {
                Orientation = Orientation.Horizontal,
                MinItemWidth = cardWidth,
                MinItemHeight = cardHeight,
                MinColumnSpacing = 16,
                MinRowSpacing = 16,
            },
            ItemTemplate = new GalleryCards(step => Card(
                step,
                cardWidth,
                cardHeight,
                gallery)),
            Margin = new(20),
        };
        var count = new TextBlock { Margin = new(20, 10, 20, 10), FontSize = 12 };
        AutomationProperties.SetAutomationId(count, "ScreenshotGalleryCount");
        var footer = new Microsoft.UI.Xaml.Controls.Border { Background = White, Child = count };
        var scrollViewer = new ScrollViewer
        {
            Content = repeater,
            HorizontalContentAlignment = HorizontalAlignment.Stretch,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
        };
        var content = new Grid { Background = Canvas };
        content.RowDefinitions.Add(new() { Height = GridLength.Auto });
        content.RowDefinitions.Add(new());
        content.Children.Add(footer);
        Grid.SetRow(scrollViewer, 1);
        content.Children.Add(scrollViewer);
        gallery.Content = content;
        WindowPlacement.MoveToDisplay(gallery.AppWindow, display, work);
        gallery.AppWindow.MoveAndResize(new RectInt32(
            work.X + (work.Width - width) / 2,
            work.Y + (work.Height - height) / 2,
            width,
            height));
        _gallery = gallery;
        _galleryRepeater = repeater;
        _galleryCount = count;
        // Clearing every field on close makes the next ShowGallery build a fresh window and makes
        // UpdateGallery return early until then.
        gallery.Closed += (_, _) =>
        {
            _gallery = null;
            _galleryRepeater = null;
            _gallerySteps = null;
            _galleryCount = null;
        };
    }

    /// <summary>
    /// Builds a new card for each item the repeater realizes. Recycling only detaches the element
    /// from its panel, so no card is ever reused for another item.
    /// </summary>
    private sealed class GalleryCards(
        Func<ScreenshotReplyPreviewSource, FrameworkElement> create) : IElementFactory
    {
        public UIElement GetElement(ElementFactoryGetArgs args) =>
            create((ScreenshotReplyPreviewSource)args.Data);

        public void RecycleElement(ElementFactoryRecycleArgs args)
        {
            var parent = args.Parent ?? VisualTreeHelper.GetParent(args.Element);
            if (parent is Panel panel)
            {
                panel.Children.Remove(args.Element);
            }
        }
    }

    /// <summary>
    /// Returns early when no gallery exists, then updates the count label, using the singular key
    /// for exactly one step.
    /// </summary>
    private void UpdateGallery(CaptureStep[] steps)
    {
        if (_galleryCount is not { } label ||
            _galleryRepeater is not { } repeater)
        {
            return;
        }
        label.Text = Text(steps.Length == 1 ? "ScreenshotShotCountOne" : "ScreenshotShotCount", steps.Length);
        var project = Editor.PreviewProject;
        var latest = steps.Select(step =>
            ScreenshotReplyPreviewSource.Capture(project, step)).ToArray();
        // Retain the native surfaces of unchanged cards while newly captured screenshots
        // appear at the front.
        var inserted = latest.Length - (_gallerySteps?.Count ?? 0);
        if (_gallerySteps is { } cached &&
            inserted >= 0 &&
            cached.Zip(latest[inserted..]).All(pair => pair.First.SameCard(pair.Second)))
        {
            for (var index = 0; index < inserted; index++)
            {
                cached.Insert(index, latest[index]);
            }
            return;
        }

        _gallerySteps = new(latest);
        repeater.ItemsSource = _gallerySteps;
    }
}
