/*
 * Shows an always-on-top live list of the steps captured so far, placed beside the recording HUD,
 * and lets the user restore skipped steps. The constructor sizes and positions the window against
 * the HUD's display work area. It also tries to exclude the window from screen capture and ties
 * thumbnail cancellation to the Closed event. Each ApplyDraft call turns a draft into rows:
 * numbered visible steps, then a collapsible skipped-group header and, when expanded, the skipped
 * steps. It patches the bound ObservableCollection in place. Thumbnails load lazily per row image,
 * and a restore click raises RestoreRequested with the step id.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using ValteVik.Contracts;
using ValteVik.Intelligence;
using ValteVik.Windows.Services;

namespace ValteVik.Windows;

/// <summary>
/// Local presentation state shared with retained row templates. Changing
/// <see cref="IsEnabled"/> must not rebuild the step rows or their screenshots.
/// </summary>
public sealed class LiveDocumentRestoreState : INotifyPropertyChanged
{
    /// <summary>
    /// Starts true, so restore buttons are enabled until SetRestoreEnabled(false) is called.
    /// </summary>
    private bool _isEnabled = true;

    public event PropertyChangedEventHandler? PropertyChanged;

    public bool IsEnabled
    {
        get => _isEnabled;
        set
        {
            // Raising no event for an unchanged value keeps bound templates from re-evaluating
            // needlessly.
            if (_isEnabled == value)
            {
                return;
            }
            _isEnabled = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsEnabled)));
        }
    }
}

public sealed partial class LiveDocumentWindow : Window
{
    /// <summary>
    /// Localizer taking a resource key and format arguments; all window text goes through Text.
    /// </summary>
    private readonly Func<string, object[], string> _text;
    private readonly string _directory;
    /// <summary>
    /// Bound once as DocumentSteps.ItemsSource and edited in place by ApplyDraft, never replaced.
    /// </summary>
    private readonly ObservableCollection<LiveDocumentRow> _rows = [];
    /// <summary>
    /// One instance is shared by every skipped row's RestoreState, so toggling IsEnabled updates
    /// all restore buttons at once.
    /// </summary>
    private readonly LiveDocumentRestoreState _restore = new();
    /// <summary>
    /// Cancelled and disposed on Closed; in-flight thumbnail loads observe its token.
    /// </summary>
    private readonly CancellationTokenSource _thumbnailLifetime = new();
    private readonly bool _captureExclusionSupported;
    /// <summary>
    /// The last draft received, kept so SkippedGroup_Click can rebuild after toggling the group.
    /// </summary>
    private RecordingStepUpdate? _draft;
    /// <summary>
    /// Id of the newest visible step from the previous ApplyDraft; auto-scroll happens only when
    /// this changes.
    /// </summary>
    private Guid? _lastIncluded;
    private bool _showSkipped;
    private bool _closed;
    private string? _skippedLabel;
    private LiveCloudPlanningState _planningState;

    public LiveDocumentWindow(Func<string, object[], string> text, string directory, RecordingHudWindow hud)
    {
        InitializeComponent();
        _text = text;
        _directory = directory;
        Title = Text("LiveDocumentTitle");
        DocumentSteps.ItemsSource = _rows;
        EmptyDocumentTitle.Text = Text("LiveDocumentWaiting");
        EmptyDocumentMessage.Text = Text("LiveDocumentWaitingMessage");
        // Keep editing reachable without allowing the HUD or an in-progress
        // screenshot to cover the document. Never fullscreen this tool window.
        if (AppWindow.Presenter is OverlappedPresenter presenter)
        {
            presenter.IsAlwaysOnTop = true;
            presenter.IsMinimizable = false;
            presenter.IsMaximizable = false;
        }
        var hudDisplay = DisplayArea.GetFromWindowId(hud.AppWindow.Id, DisplayAreaFallback.Primary);
        var screen = WindowPlacement.ScreenWorkArea(hudDisplay);
        var scale = hud.DpiScale;
        // The 12-unit gap is scaled to pixels, e.g. scale 1.5 gives 18.
        var gap = (int)Math.Ceiling(12 * scale);
        var hudPosition = hud.AppWindow.Position;
        var hudSize = hud.AppWindow.Size;
        WindowPlacement.MoveToDisplay(AppWindow, hudDisplay, screen);
        // Frame sizes are the outer size minus the client size, floored at 0; they convert the
        // client sizes requested below into outer bounds.
        var horizontalFrame = Math.Max(0, AppWindow.Size.Width - AppWindow.ClientSize.Width);
        var verticalFrame = Math.Max(0, AppWindow.Size.Height - AppWindow.ClientSize.Height);
        // Clamping both edges into the work area keeps belowSpace and aboveSpace non-negative.
        var hudBottom = Math.Clamp(hudPosition.Y + hudSize.Height + gap, screen.Y, screen.Y + screen.Height);
        var hudTop = Math.Clamp(hudPosition.Y - gap, screen.Y, screen.Y + screen.Height);
        var belowSpace = screen.Y + screen.Height - hudBottom;
        var aboveSpace = hudTop - screen.Y;
        var minimumHeight = (int)Math.Ceiling(500 * scale);
        // Goes below if a 500-unit client plus frame fits there, otherwise on the larger side,
        // with ties going below. Example at scale 1 with a 40 px frame: below 400 and above 700
        // gives 400 < 540 and 400 < 700, so it goes above.
        var placeBelow = belowSpace >= minimumHeight + verticalFrame || belowSpace >= aboveSpace;
        var availableHeight = placeBelow ? belowSpace : aboveSpace;
        // Width is at most 380 units and never wider than the work area minus the frame and both
        // gaps. Height is at most 500 units and never taller than the chosen side minus the frame,
        // with 1 as the minimum for each.
        AppWindow.ResizeClient(new(Math.Min((int)Math.Ceiling(380 * scale),
            Math.Max(1, screen.Width - horizontalFrame - gap * 2)),
            Math.Min(minimumHeight, Math.Max(1, availableHeight - verticalFrame))));
        // The largest left and top that keep the window on screen; Max keeps each bound at or
        // above the minimum, so Math.Clamp never gets min > max.
        var right = Math.Max(screen.X, screen.X + screen.Width - AppWindow.Size.Width);
        var bottom = Math.Max(screen.Y, screen.Y + screen.Height - AppWindow.Size.Height);
        // Right-aligns with the HUD's right edge and sits just below or above it.
        AppWindow.Move(new(
            Math.Clamp(hudPosition.X + hudSize.Width - AppWindow.Size.Width, screen.X, right),
            Math.Clamp(placeBelow ? hudBottom : hudTop - AppWindow.Size.Height, screen.Y, bottom)));
        var handle = WinRT.Interop.WindowNative.GetWindowHandle(this);
        // When this is false, UpdatePlanningStatus appends a warning to the status.
        _captureExclusionSupported = WindowCaptureProtection.TryExcludeFromCapture(handle);
        var mouseActivation = new CaptureWindowMouseActivation(handle);
        // _closed is set first so queued scroll callbacks and thumbnail loads bail out.
        Closed += (_, _) =>
        {
            _closed = true;
            mouseActivation.Dispose();
            _thumbnailLifetime.Cancel();
            _thumbnailLifetime.Dispose();
        };
    }

    public event Action<Guid>? RestoreRequested;

    public void ApplyDraft(RecordingStepUpdate draft)
    {
        _draft = draft;
        // Only captured steps count; visible ones are numbered from 1, skipped ones get no number.
        var included = draft.Steps.Where(RecordingStepUpdate.IsCapturedStep).ToArray();
        var visible = included.Where(step => !step.IsSkipped).ToArray();
        var skipped = included.Where(step => step.IsSkipped).ToArray();
        var rows = visible.Select((step, index) => BuildStepRow(step, index + 1)).ToList();
        DocumentName.Text = draft.Name;
        DocumentStepCount.Text = visible.Length.ToString();
        AutomationProperties.SetName(DocumentStepCount, Text("CaptureStepCount", visible.Length));
        // Null when nothing is skipped. It serves as both the group header title and a status
        // suffix, so it is set before UpdatePlanningStatus.
        _skippedLabel = skipped.Length == 0
            ? null
            : Text("LiveDocumentSkipped", skipped.Length);
        UpdatePlanningStatus();
        if (_skippedLabel is not null)
        {
            // Header row carrying only a title and a chevron glyph that reflects _showSkipped.
            rows.Add(new(
                _skippedLabel,
                null,
                null,
                null,
                null,
                null,
                null,
                null,
                _showSkipped ? "\uE70D" : "\uE76C"));
            if (_showSkipped)
            {
                rows.AddRange(skipped.Select(step => BuildStepRow(step, null)));
            }
        }
        // In-place diff that appends extra rows, replaces positions whose row compares unequal and
        // trims the tail; e.g. 5 old rows and 3 new ones lead to 2 removals, keeping scrolling and
        // templates stable.
        for (var index = 0; index < rows.Count; index++)
        {
            if (index >= _rows.Count)
            {
                _rows.Add(rows[index]);
            }
            else if (_rows[index] != rows[index])
            {
                _rows[index] = rows[index];
            }
        }
        while (_rows.Count > rows.Count)
        {
            _rows.RemoveAt(_rows.Count - 1);
        }
        EmptyDocument.Visibility = _rows.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        DocumentSteps.Visibility = _rows.Count == 0 ? Visibility.Collapsed : Visibility.Visible;
        // The scroll is queued to run after the list updates, and the callback drops it if the
        // window closed or a later draft changed the newest step.
        var latest = visible.LastOrDefault()?.Id;
        if (latest is { } latestID && latest != _lastIncluded)
        {
            DispatcherQueue.TryEnqueue(() =>
            {
                if (_closed || _lastIncluded != latestID) return;
                var latestRow = _rows.FirstOrDefault(row => row.StepID == latestID);
                if (latestRow is not null) DocumentSteps.ScrollIntoView(latestRow);
            });
        }
        _lastIncluded = latest;
    }

    public void SetRestoreEnabled(bool enabled) => _restore.IsEnabled = enabled;
    internal void SetCloudPlanningState(LiveCloudPlanningState state)
    {
        _planningState = state;
        UpdatePlanningStatus();
    }

    private void UpdatePlanningStatus()
    {
        // Planning-state text, then the skipped label and exclusion warning joined with " · ".
        var text = Text(LiveCloudPlanningPresentation.TextKey(_planningState));
        if (_skippedLabel is not null) text += " · " + _skippedLabel;
        if (!_captureExclusionSupported) text += " · " + Text("LiveDocumentExclusionWarning");
        // While planning, sparkles replace the state icon.
        var working = _planningState == LiveCloudPlanningState.Planning;
        DocumentPlanningSparkles.Visibility = working ? Visibility.Visible : Visibility.Collapsed;
        DocumentStatusIcon.Visibility = working ? Visibility.Collapsed : Visibility.Visible;
        DocumentStatusIcon.Glyph = LiveCloudPlanningPresentation.StateGlyph(_planningState);
        DocumentStatus.Text = text;
    }
    public void SetRestoreError(string? error)
    {
        // A null error hides the error line.
        DocumentError.Text = error ?? "";
        DocumentError.Visibility = error == null ? Visibility.Collapsed : Visibility.Visible;
    }

    private LiveDocumentRow BuildStepRow(CaptureStep step, int? number)
    {
        // A reason appears only for non-empty intelligence text; confidence is scaled to a rounded
        // percent, e.g. 0.874 becomes 87.
        var reason = step.Intelligence is { Reason: { Length: > 0 } intelligenceReason, Confidence: var confidence }
            ? Text("LiveDocumentConfidence", intelligenceReason, (int)Math.Round(confidence * 100))
            : null;
        var imageName = step.ScreenshotFile;
        // Accepts only a bare file name: no directory part, no colon and not "." or "..". Anything
        // else yields no path and no thumbnail, keeping lookups inside the images folder.
        var screenshotPath = imageName is { Length: > 0 } &&
            imageName == Path.GetFileName(imageName) &&
            !imageName.Contains(':') &&
            imageName is not "." and not ".."
            ? Path.Combine(_directory, "images", imageName)
            : null;
        // Skipped rows get the restore label and shared state, and ThumbnailStep is set only when
        // a path exists. IsAuthorDecision is true for every source but MicrosoftRefiner, including
        // when Intelligence is null.
        return new(
            step.Title,
            step.Id,
            number,
            step.Caption,
            step.Target.AppName,
            reason,
            screenshotPath,
            step.IsSkipped ? Text("LiveDocumentRestore") : null,
            RestoreState: step.IsSkipped ? _restore : null,
            ThumbnailStep: screenshotPath is null ? null : step,
            IsAuthorDecision: step.Intelligence?.Source != IntelligenceSource.MicrosoftRefiner);
    }

    private async void StepThumbnail_Loaded(object sender, RoutedEventArgs args)
    {
        if (sender is Image image)
        {
            await LoadStepThumbnailAsync(image);
        }
    }

    private async void StepThumbnail_DataContextChanged(
        FrameworkElement sender,
        DataContextChangedEventArgs args)
    {
        if (sender is not Image image)
        {
            return;
        }
        // Clearing at once stops a recycled template from showing the previous row's screenshot;
        // an unloaded image is filled later by the Loaded handler.
        image.Source = null;
        image.Visibility = Visibility.Collapsed;
        if (image.IsLoaded)
        {
            await LoadStepThumbnailAsync(image);
        }
    }

    private async Task LoadStepThumbnailAsync(Image image)
    {
        // Header rows and rows without a screenshot load nothing.
        if (_closed || image.DataContext is not LiveDocumentRow row ||
            row.ScreenshotPath is not { } path || row.ThumbnailStep is not { } step)
        {
            return;
        }
        // The token is read before awaiting because the source is disposed on close.
        var token = _thumbnailLifetime.Token;
        // Cancellation caused by closing is swallowed; any other exception escapes into the async
        // void handler.
        try
        {
            await ScreenshotPreviewImages.LoadLiveThumbnailAsync(image, path, step, token);
            // A virtualized template may be recycled or the window closed while
            // decoding. Only publish the exact row/size that requested it.
            if (!token.IsCancellationRequested && image.IsLoaded &&
                ReferenceEquals(image.DataContext, row) && image.Source is not null)
            {
                image.Visibility = Visibility.Visible;
            }
        }
        catch (OperationCanceledException) when (token.IsCancellationRequested)
        {
        }
    }

    private void SkippedGroup_Click(object sender, RoutedEventArgs e)
    {
        if (_draft is not { } draft) return;
        // Toggles expansion and rebuilds from the stored draft; before any draft arrives the click
        // is ignored.
        _showSkipped = !_showSkipped;
        ApplyDraft(draft);
    }

    private void RestoreStep_Click(object sender, RoutedEventArgs e)
    {
        // Clicks are ignored after close or while restore is disabled; the step id comes from the
        // sender's Guid Tag.
        if (_closed || !_restore.IsEnabled) return;
        if (sender is FrameworkElement { Tag: Guid id }) RestoreRequested?.Invoke(id);
    }

    private string Text(string key, params object[] arguments) => _text(key, arguments);
}
