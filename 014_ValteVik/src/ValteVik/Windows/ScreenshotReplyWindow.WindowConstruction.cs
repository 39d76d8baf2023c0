/*
 * Builds the screenshot reply editor window and its layout. The constructor stores the host's
 * callbacks for text lookup, region picking, library refresh, licensing, previews and the Notion
 * and Google hooks. It then creates the footer buttons and hands the shared panels to the
 * Initialize helpers. Finally it lays out a four-row grid: toolbar, then the step list beside the
 * artwork well, then the caption footer, then the status line. The toolbar moves its tool strip
 * onto a second row when the three groups no longer fit side by side. Selected and Screenshot look
 * up the current step by _selectedId in the opened project's manifest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Windows.Storage.Streams;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.UI.Composition;
using Microsoft.UI.Input;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Shapes;
using Microsoft.Windows.ApplicationModel.Resources;
using ValteVik.Contracts;
using ValteVik.Windows.Export;
using ValteVik.Windows.Integrations;
using ValteVik.Windows.Project;
using ValteVik.Windows.RegionPicker;
using ValteVik.Windows.Settings;
using ValteVik.Windows.Storage;
using ValteVik.Windows.VideoCompositing;
using Windows.ApplicationModel.DataTransfer;
using Windows.Foundation;
using Windows.System;
using Windows.UI;
using Windows.Storage;
using Windows.Storage.Pickers;
using WinRT.Interop;

namespace ValteVik.Windows;
internal sealed partial class ScreenshotReplyWindow : Window
{
private readonly ProjectLibrary _library;
private readonly ProjectLibraryItem _item;
/// <summary>
/// Localized text lookup that takes a resource key and format arguments; every Text call goes
/// through it, so all labels depend on the host's formatter.
/// </summary>
private readonly Func<string, object[], string> _text;
private readonly Func<Task<ScreenshotSelection?>> _pickRegion;
private readonly Func<Task> _refreshLibrary;
private readonly Func<ExportEntitlement> _entitlement;
private readonly Func<string, Func<ExportEntitlement, bool>, Task<bool>> _openLicense;
private readonly Action<ScreenshotReplyWindow> _showFloatingPreview;
private readonly NotionConnectionClient _notion;
/// <summary>
/// App-wide token supplied by the host, separate from _lifetime, which belongs only to this window
/// and ends when it closes.
/// </summary>
private readonly CancellationToken _appLifetime;
private readonly Action _refreshNotionConnection;
private readonly Func<Action> _captureGoogleConnection;
private readonly Func<XamlRoot, ScreenshotReplyDelivery, bool, CancellationToken, Task> _openGoogleDocument;
/// <summary>
/// A transparent brush, unlike a null background, lets the grid receive pointer input over its
/// empty areas.
/// </summary>
private readonly Grid _artworkCanvas = new() { Background = new SolidColorBrush(Colors.Transparent) };
/// <summary>
/// Not hit-testable, so the feedback shapes drawn here never take pointer events away from the
/// artwork beneath.
/// </summary>
private readonly Canvas _artworkFeedback = new() { IsHitTestVisible = false };
/// <summary>
/// Dash pattern in multiples of the stroke thickness; the empty collection below draws a solid
/// line, so the outline style switches by swapping collections.
/// </summary>
private readonly DoubleCollection _dashedReplyOutline = new() { 4, 3 };
private readonly DoubleCollection _solidReplyOutline = new();
private readonly Rectangle _artworkOutline = new()
{
    Stroke = App.AccentBrush,
    StrokeThickness = 2,
    Visibility = Visibility.Collapsed,
};
/// <summary>
/// Eight identical 8x8 handles, all created hidden; each one is a separate Ellipse because a XAML
/// element can have only one parent.
/// </summary>
private readonly Ellipse[] _replyHandles = Enumerable.Range(0, 8).Select(_ => new Ellipse
{
    Width = 8,
    Height = 8,
    Stroke = App.AccentBrush,
    StrokeThickness = 1.5,
    Fill = new SolidColorBrush(Colors.White),
    Visibility = Visibility.Collapsed,
}).ToArray();
private readonly SpotlightGesturePreview _spotlightPreview = new();
/// <summary>
/// Maps each screenshot tool to its toggle button; it starts empty and is filled during tool setup.
/// </summary>
private readonly Dictionary<ScreenshotTool, ToggleButton> _tools = [];
private readonly MenuFlyout _cropMenu = new();
/// <summary>
/// First column of the root grid, which holds the step list; it starts 180 pixels wide.
/// </summary>
private readonly ColumnDefinition _leftReplyColumn = new() { Width = new GridLength(180) };
private readonly ToggleButton _backgroundToggle = new();
private readonly StackPanel _backgroundPanel = new() { Spacing = 10, Padding = new(12) };
private readonly ScrollViewer _backgroundScroll = new() { Visibility = Visibility.Collapsed };
private readonly Border _replyTextCard = new() { Visibility = Visibility.Collapsed, Padding = new(8), CornerRadius = new(8) };
private readonly Canvas _replyTextOverlay = new();
/// <summary>
/// Caps inline reply text at 4096 characters and allows line breaks and wrapping.
/// </summary>
private readonly TextBox _replyTextEditor = new()
{
    MaxLength = 4096,
    AcceptsReturn = true,
    TextWrapping = TextWrapping.Wrap,
};
private readonly StackPanel _replyStyleBar = new()
{
    Orientation = Orientation.Horizontal,
    Spacing = 8,
    Height = 35,
    Padding = new(8, 0, 8, 0),
    Visibility = Visibility.Collapsed,
};
private readonly Slider _replyStyleSize = new() { Width = 100, StepFrequency = 1, SmallChange = 1, VerticalAlignment = VerticalAlignment.Center };
private readonly TextBlock _replyStyleLabel = new() { VerticalAlignment = VerticalAlignment.Center };
private readonly TextBlock _replyStyleValue = new() { MinWidth = StepScrollEdge, VerticalAlignment = VerticalAlignment.Center };
private readonly ContentControl _replyStyleSwatches = new() { VerticalAlignment = VerticalAlignment.Center };
private readonly Button _replyCustomColor = new() { VerticalAlignment = VerticalAlignment.Center, Padding = new(6, 2, 6, 2) };
private ScreenshotToolSection _replyStyleSection;
private ScreenshotReplyCaptionDrafts _captionDrafts = new();
/// <summary>
/// Keyed by step id; each entry keeps the list row, its visible text block and the accessible name
/// given to that row.
/// </summary>
private readonly Dictionary<Guid, (ListViewItem Item, TextBlock Text, string AccessibleName)> _captionRows = [];
private readonly TextBlock _captionStatus = new() { FontSize = 11, VerticalAlignment = VerticalAlignment.Center };
/// <summary>
/// Cancelled and then disposed in the Closed handler; after that its Token can no longer be read.
/// </summary>
private readonly CancellationTokenSource _lifetime = new();
private readonly Button _add;
private readonly Button _save;
private readonly Button _export;
private readonly Button _copy;
private readonly Button _share;
private readonly ListView _steps = new() { SelectionMode = ListViewSelectionMode.Single };
private readonly Image _image = new() { Stretch = Microsoft.UI.Xaml.Media.Stretch.Fill };
private readonly TextBox _caption =
    new() { AcceptsReturn = true, TextWrapping = TextWrapping.Wrap, MaxHeight = 110 };
private readonly TextBlock _status = new() { TextWrapping = TextWrapping.Wrap };
/// <summary>
/// Undo and redo stacks of reply revisions, kept as two separate lists.
/// </summary>
private readonly List<ReplyRevision> _replyUndo = [];
private readonly List<ReplyRevision> _replyRedo = [];
/// <summary>
/// Starts at zero width, so the object inspector takes no space until it is widened.
/// </summary>
private readonly ColumnDefinition _objectColumn = new() { Width = new(0) };
private readonly StackPanel _objectPanel = new() { Spacing = 10, Padding = new(12) };
private readonly ScrollViewer _objectScroll = new() { Visibility = Visibility.Collapsed };
/// <summary>
/// New marks and new text both start with the same color value; marks start 6 wide.
/// </summary>
private uint _newMarkColor = 0xEC3013u;
private uint _newTextColor = 0xEC3013u;
private double _newMarkWidth = 6;
private readonly ProgressRing _replyShareProgress = new() { Width = 16, Height = 16, Visibility = Visibility.Collapsed };
private readonly Grid _stepListHost = new();
private readonly Canvas _stepDragLayer = new() { IsHitTestVisible = false };
private readonly Rectangle _stepInsertionLine = new()
{
    Height = 2,
    RadiusX = 1,
    RadiusY = 1,
    Fill = App.AccentBrush,
    Visibility = Visibility.Collapsed,
};
/// <summary>
/// Ticks at StepScrollInterval; it is stopped again through ClearStepDrag when the window closes.
/// </summary>
private readonly DispatcherTimer _stepScrollTimer = new() { Interval = StepScrollInterval };
/// <summary>
/// The ScrollViewer's own zoom is turned off, and content is anchored at the top-left so it grows
/// to the right and downward.
/// </summary>
private readonly ScrollViewer _artworkScroll = new()
{
    HorizontalScrollMode = ScrollMode.Enabled,
    VerticalScrollMode = ScrollMode.Enabled,
    HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
    VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
    HorizontalContentAlignment = HorizontalAlignment.Left,
    VerticalContentAlignment = VerticalAlignment.Top,
    ZoomMode = ZoomMode.Disabled,
};
private readonly Canvas _artworkSurface = new()
{
    Background = new SolidColorBrush(Colors.Transparent),
};
/// <summary>
/// Starting zoom setting; its meaning is defined by the zoom controls set up in
/// InitializeArtworkZoom.
/// </summary>
private int _canvasZoom = 3;
public ScreenshotReplyWindow(ProjectLibrary library, ProjectLibraryItem item,
    OpenedProject project, Func<string, object[], string> text,
    Func<Task<ScreenshotSelection?>> pickRegion, Func<Task> refreshLibrary,
    Func<ExportEntitlement> entitlement,
    Func<string, Func<ExportEntitlement, bool>, Task<bool>> openLicense,
    Action<ScreenshotReplyWindow> showFloatingPreview, NotionConnectionClient notion,
    CancellationToken appLifetime, Action refreshNotionConnection,
    Func<Action> captureGoogleConnection,
    Func<XamlRoot, ScreenshotReplyDelivery, bool, CancellationToken, Task> openGoogleDocument)
{
    _library = library;
    _item = item;
    _project = project;
    _text = text;
    _pickRegion = pickRegion;
    _refreshLibrary = refreshLibrary;
    _entitlement = entitlement;
    _openLicense = openLicense;
    _showFloatingPreview = showFloatingPreview;
    _notion = notion;
    _appLifetime = appLifetime;
    _refreshNotionConnection = refreshNotionConnection;
    _captureGoogleConnection = captureGoogleConnection;
    _openGoogleDocument = openGoogleDocument;
    Title = Text("ScreenshotReplyTitle");
    _add = Button("ScreenshotAdd", AddAsync);
// Commits any pending inline reply text first; the caption save runs only if FinishReplyTextAsync
// reports success, so a failed commit saves nothing.
_save = Button("ScreenshotSaveCaption", async () =>
{
    if (await FinishReplyTextAsync()) await ResolveCaptionSaveAsync(false);
});_export = new Button { Content = Text("ScreenshotExportMenu") };
    _copy = Button("ScreenshotCopyImage",
        () => ShareFromEditorAsync(ScreenshotShareAction.Copy));
    _share = Button("ScreenshotSystemShare",
        () => ShareFromEditorAsync(ScreenshotShareAction.System));
    // Runs after _copy, _share and _export exist, since the sharing setup can only use buttons
    // that have already been assigned.
    InitializeScreenshotSharing();
    _caption.PlaceholderText = Text("ScreenshotCaption");
    AutomationProperties.SetName(_caption, _caption.PlaceholderText);
    AutomationProperties.SetAutomationId(_caption, "ScreenshotReplyCaption");
    // The selection handler is attached before InitializeStepList runs, so selection changes made
    // during list setup also reach ChangeStep.
    _steps.SelectionChanged += ChangeStep;
    InitializeStepList();
    // Closing goes to OnClosing before the window shuts; the cleanup work is done in the Closed
    // handler below.
    AppWindow.Closing += OnClosing;
    Closed += (_, _) =>
    {
        // Set first so work that checks _closed stops. The token is cancelled before it is
        // disposed, so pending operations still see the cancellation.
        _closed = true;
        ClearStepDrag();
        CancelBackgroundPreview();
        _captionTimer.Stop();
        _lifetime.Cancel();
        _lifetime.Dispose();
    };
    // Root grid with two columns (step list, then editor) and four rows: auto-height toolbar,
    // star-sized content, auto footer, auto status.
    var g = new Grid
    {
        Style = (Style)Application.Current.Resources["ValteVikCanvasStyle"],
        Padding = new(16),
        RowSpacing = 10,
        ColumnSpacing = 12,
    };
    g.ColumnDefinitions.Add(_leftReplyColumn);
        g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
    g.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
    g.RowDefinitions.Add(new RowDefinition());
    g.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
    g.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
    var toolbar = new Grid { ColumnSpacing = 8, RowSpacing = 4 };
    toolbar.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
    toolbar.ColumnDefinitions.Add(new ColumnDefinition());
    toolbar.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
    toolbar.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
    toolbar.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
    // Remembers where the tool strip currently sits, so LayoutToolbar rearranges children only
    // when that placement actually changes.
    var toolsOnSecondRow = false;
    var capture = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6 };
    var tools = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 1 };
    var recent = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 1 };
    var canvasActions = new StackPanel
    {
        Orientation = Orientation.Horizontal,
        Spacing = 4,
        HorizontalAlignment = HorizontalAlignment.Right,
    };
    capture.Children.Add(_add);
    InitializeBackgroundEditor(capture, g);
    // The zoom controls go into canvasActions before recent is appended on the next lines, so they
    // sit to the left of the history strip. The object inspector, added later, places its items
    // after it.
    InitializeArtworkZoom(canvasActions);
    InitializeReplyHistory(recent, g);
    InitializeArtworkEditor(tools, recent);
    canvasActions.Children.Add(recent);
    InitializeCaptionEditor(g);
    InitializeObjectInspector(canvasActions, g);
    toolbar.Children.Add(capture);
    var toolScroll = new ScrollViewer
    {
        Content = tools,
        HorizontalScrollMode = ScrollMode.Enabled,
        HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden,
        VerticalScrollMode = ScrollMode.Disabled,
        HorizontalContentAlignment = HorizontalAlignment.Center,
    };
    Grid.SetColumn(toolScroll, 1);
    toolbar.Children.Add(toolScroll);
    Grid.SetColumn(canvasActions, 2);
    toolbar.Children.Add(canvasActions);
    // Measures each group at a practically unlimited width and adds two 8-pixel gaps. For example,
    // groups of 200, 500 and 250 give 966, which is more than a 900-wide toolbar, so the tools
    // wrap to row 1 and span all three columns.
    void LayoutToolbar()
    {
        const double spacing = 8;
        // Clears any MaxHeight left over from an earlier wrap so the tool strip is measured from
        // its default state.
        toolScroll.ClearValue(ScrollViewer.MaxHeightProperty);
        const double unlimitedWidth = 100_000;
        capture.Measure(new(unlimitedWidth, double.PositiveInfinity));
        toolScroll.Measure(new(unlimitedWidth, double.PositiveInfinity));
        canvasActions.Measure(new(unlimitedWidth, double.PositiveInfinity));
        var total = capture.DesiredSize.Width + toolScroll.DesiredSize.Width
            + canvasActions.DesiredSize.Width + spacing * 2;
        // The 0.5 tolerance keeps rounding in ActualWidth from flipping the layout back and forth.
        var next = total > toolbar.ActualWidth + .5;
        // Returning early when nothing changes avoids removing and re-adding the strip, which
        // would itself raise more SizeChanged events.
        if (next == toolsOnSecondRow) return;
        toolsOnSecondRow = next;
        // The strip is removed, given new row and column values, and added back to the toolbar.
        toolbar.Children.Remove(toolScroll);
        if (next)
        {
            Grid.SetRow(toolScroll, 1);
            Grid.SetColumn(toolScroll, 0);
            Grid.SetColumnSpan(toolScroll, 3);
            toolScroll.SetValue(ScrollViewer.MaxHeightProperty, double.PositiveInfinity);
            toolbar.Children.Add(toolScroll);
        }
        else
        {
            Grid.SetRow(toolScroll, 0);
            Grid.SetColumn(toolScroll, 1);
            Grid.SetColumnSpan(toolScroll, 1);
            toolbar.Children.Add(toolScroll);
        }
    }
    // Layout is recomputed whenever the toolbar or either fixed group changes size; the tool strip
    // itself is not watched.
    toolbar.SizeChanged += (_, _) => LayoutToolbar();
    capture.SizeChanged += (_, _) => LayoutToolbar();
    canvasActions.SizeChanged += (_, _) => LayoutToolbar();
    Grid.SetColumnSpan(toolbar, 3);
    g.Children.Add(toolbar);
    Grid.SetRow(_stepListHost, 1);
    g.Children.Add(_stepListHost);
    var right = new Grid();
    // The editor column has a 36-pixel row for the style bar, which scrolls sideways, and the
    // artwork well below it.
    right.RowDefinitions.Add(new RowDefinition { Height = new(36) });right.RowDefinitions.Add(new RowDefinition());
    right.Children.Add(new ScrollViewer
    {
        Content = _replyStyleBar,
        HorizontalScrollMode = ScrollMode.Enabled,
        HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden,
        VerticalScrollMode = ScrollMode.Disabled,
    });
    var imageWell = new Border
    {
        Style = (Style)Application.Current.Resources["ValteVikImageWellStyle"],
        CornerRadius = new(8),
        Child = _artworkScroll,
    };
    Grid.SetRow(imageWell, 1);
    right.Children.Add(imageWell);
    Grid.SetRow(right, 1);
    Grid.SetColumn(right, 1);
    g.Children.Add(right);
    var footer = new Grid { ColumnSpacing = 8 };
    footer.ColumnDefinitions.Add(
        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
    footer.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
    footer.Children.Add(_caption);
    var actions = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6, VerticalAlignment = VerticalAlignment.Center };
    actions.Children.Add(_captionStatus);
    actions.Children.Add(_replyShareProgress);
    // A polite live region, so screen readers announce status changes without interrupting.
    AutomationProperties.SetLiveSetting(_status, AutomationLiveSetting.Polite);
    // Footer actions run left to right: caption status, share progress ring, then save, export,
    // share and copy.
    foreach (var button in new[] { _save, _export, _share, _copy })
        actions.Children.Add(button);
    Grid.SetColumn(actions, 1);
    footer.Children.Add(actions);
    Grid.SetRow(footer, 2);
    Grid.SetColumnSpan(footer, 3);
    g.Children.Add(footer);
    Grid.SetRow(_status, 3);
    Grid.SetColumnSpan(_status, 3);
    g.Children.Add(_status);
    Content = g;
    // Uses the primary display when the window's own display can't be found, then sizes the client
    // area to 1000x680 centered in the work area.
    var display = DisplayArea.GetFromWindowId(AppWindow.Id, DisplayAreaFallback.Primary);
    WindowPlacement.ResizeClientAndCenter(AppWindow,
        WindowNative.GetWindowHandle(this), WindowPlacement.ScreenWorkArea(display),
        1000, 680);
    // Opens on the first step of the manifest, or with null when the project has no steps.
    ShowProject(_project.Manifest.Steps.FirstOrDefault()?.Id);
}
private string Text(string key, params object[] args) => _text(key, args);
/// <summary>
/// The click handler awaits the action inside an async lambda, so an exception from it is raised on
/// the UI context rather than returned to a caller.
/// </summary>
private Button Button(string key, Func<Task> action)
{
    var button = new Button { Content = Text(key) };
    button.Click += async (_, _) => await action();
    return button;
}private Button ReplyIconButton(string key, string glyph, Func<Task> action)
{
    // Icon-only button, 34 pixels wide, with no text content; the localized label becomes its
    // automation name and tooltip so it stays identifiable.
    var label = Text(key);
    var button = new Button { Width = 34, MinHeight = 34, Padding = new(0), Content = new FontIcon { Glyph = glyph, FontSize = 14 } };
    AutomationProperties.SetName(button, label);
    ToolTipService.SetToolTip(button, label);
    button.Click += async (_, _) => await action();
    return button;
}
/// <summary>
/// Searches the manifest steps in order for _selectedId and yields null when no step has that id.
/// </summary>
private CaptureStep? Selected =>
    _project.Manifest.Steps.FirstOrDefault(step => step.Id == _selectedId);
/// <summary>
/// Null when nothing is selected or when the project records no screenshot path for the selected
/// id.
/// </summary>
private string? Screenshot => _selectedId is { } id
    && _project.ScreenshotPaths.GetValueOrDefault(id) is { } path ? path : null;
}
