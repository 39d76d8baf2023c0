/*
 * Handles pointer editing of a screenshot reply's artwork: selecting, moving and resizing marks,
 * cropping, drawing new marks and highlighting text, then saving the result.
 * InitializeArtworkEditor wires the canvas pointer events. ArtworkPressed checks editor state,
 * hit-tests marks, captures the pointer and stores an _artworkGesture. ArtworkMoved updates that
 * gesture's current point and queues a preview. ArtworkReleased clears the gesture and dispatches
 * on its tool. Every change is written through SaveArtworkAsync, which flushes the caption,
 * rechecks the selection and hands the new crop and marks to the library together with the
 * fingerprint the gesture started from.
 */
using System.Collections.Concurrent;
using System.IO.Compression;
using System.Net.Http.Json;
using System.Net.Mail;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text.Json;
using ValteVik.Contracts;
using ValteVik.Windows;
using ValteVik.Windows.Export;
using ValteVik.Windows.Integrations;
using ValteVik.Windows.Project;
using ValteVik.Windows.RegionPicker;
using ValteVik.Windows.Settings;
using ValteVik.Windows.Update;
using ValteVik.Windows.VideoCompositing;
using Windows.ApplicationModel.DataTransfer;
using Windows.Foundation;
using Windows.Graphics.Imaging;
using Windows.Security.Authentication.Web;
using Windows.Security.Cryptography;
using Windows.Security.Cryptography.Core;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.Storage.Streams;
using WinRT.Interop;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Input;
using Microsoft.UI.Text;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Shapes;
using Microsoft.UI.Xaml.Automation;
using Microsoft.Windows.System;
using AppLifecycle = Microsoft.Windows.AppLifecycle;
using ElementTheme = Microsoft.UI.Xaml.ElementTheme;
using Windows.System;
using Microsoft.Win32;
using Microsoft.Web.WebView2.Core;

namespace ValteVik.Windows;

internal sealed partial class ScreenshotReplyWindow : Window
{
    private Button _removeMark;
    private ScreenshotTool _tool = ScreenshotTool.Select;
    private ScreenshotPng _artwork;
    /// <summary>
    /// Version of the artwork being shown. A press cannot start a gesture without it, and
    /// SaveArtworkAsync falls back to it when no gesture fingerprint is passed.
    /// </summary>
    private ProjectFileFingerprint _artworkFingerprint;
    private ProjectFileFingerprint _artworkBackground;
    /// <summary>
    /// The gesture in progress, or null. While it is set, new presses are ignored, and only the
    /// pointer whose id it holds can move, release or cancel it.
    /// </summary>
    private ArtworkGesture _artworkGesture;
    /// <summary>
    /// Id of the selected mark within the selected step. Pressing with the Select tool sets or
    /// clears it, and saving a newly added mark sets it.
    /// </summary>
    private Guid? _markId;
    private int _artworkRevision;
    private ReplyGesturePreview _queuedGesturePreview;
    private ImageSource _committedGestureImage;
    private int _gesturePreviewRevision;
    private bool _renderingGesturePreview;
    private Guid? _backgroundStep;
    private ScreenshotReplyStyle _shownBackground;
    private string _backgroundImage;
    private ReplyBackgroundPreview _backgroundPreview;
    private ReplyBackgroundPreview _queuedBackgroundPreview;
    private bool _renderingBackgroundPreview;
    private Button _discardReplyText;
    private ReplyTextEdit _replyTextEdit;
    private ReplyStyleTarget _shownReplyStyleTarget;
    private uint? _shownReplyColor;
    private bool _bindingReplyStyle;
    private bool _committingReplyText;
    private bool _replyTextComposing;
    private Microsoft.UI.Dispatching.DispatcherQueueTimer _captionTimer;
    private Dictionary<Guid, ScreenshotReplyCaptionDraft> _writingCaptions;
    private Task<bool> _captionWrite;
    private Exception _captionSaveError;
    private bool _captionComposing;
    private CaptureStep _captionCompositionStep;
    private bool _captionNeedsLayoutRefresh;
    private bool _resolvingCaptionSave;
    private OpenedProject _project;
    private Guid? _selectedId;
    private bool _binding;
    private bool _busy;
    private bool _closingAfterSave;
    private bool _closeRequested;
    private bool _trashInProgress;
    private bool _closed;
    private const int MaximumReplyHistory = 60;
    private Button _undoReply;
    private Button _redoReply;
    private ToggleButton _objectToggle;
    private CaptureStep _inspectedStep;
    private StepAnnotation _inspectedMark;
    private ProjectFileFingerprint _inspectedFingerprint;
    private bool _inspectorInitialized;
    private InspectorTextEdit _inspectorTextEdit;
    private Task<bool> _inspectorTextWrite;
    private double? _newTextSize;
    private bool _sharingReply;
    private const double StepScrollEdge = 28;
    private ScrollViewer _stepListScroll;
    private StepDrag _stepDrag;
    private CancellationTokenSource _replyTextHighlightScan;
    private ScreenshotCanvasScrollLayout _artworkViewport;
    private Button _zoomOut;
    private Button _zoomIn;
    private Button _zoomFit;

    /// <summary>
    /// The image is added to the canvas before the feedback layer, so the outline and handles draw
    /// above it. Losing pointer capture is routed to the same cancel path as an explicit pointer
    /// cancel.
    /// </summary>
    private void InitializeArtworkEditor(Panel toolbar, Panel history)
    {
        _artworkCanvas.Children.Add(_image);
        _artworkFeedback.Children.Add(_artworkOutline);
        foreach (Ellipse handle in _replyHandles)
        {
            _artworkFeedback.Children.Add(handle);
        }
        _spotlightPreview.Attach(_artworkFeedback);
        _artworkCanvas.Children.Add(_artworkFeedback);
        _artworkCanvas.PointerPressed += ArtworkPressed;
        _artworkCanvas.PointerMoved += ArtworkMoved;
        _artworkCanvas.PointerReleased += ArtworkReleased;
        _artworkCanvas.PointerCanceled += ArtworkCanceled;
        _artworkCanvas.PointerCaptureLost += ArtworkCanceled;
        // The outline is drawn in view coordinates that depend on the canvas size, so it is
        // redrawn whenever that size changes.
        _artworkCanvas.SizeChanged += (_, _) => DrawArtworkOutline();
        InitializeArtworkCanvasZoom();
        MenuFlyoutItem reset = new() { Text = Text("ScreenshotResetCrop") };
        reset.Click += (_, _) => FinishCropEdit();
        _cropMenu.Items.Add(reset);
        AddTools(toolbar);
        _tools[ScreenshotTool.Crop].ContextFlyout = _cropMenu;
        _removeMark = ReplyIconButton("ScreenshotRemoveMark", "\uE74D", RemoveReplyMarkAsync);
        history.Children.Add(_removeMark);
        KeyboardAccelerator escape = new() { Key = VirtualKey.Escape };
        escape.Invoked += (_, args) =>
        {
            // Escape is left to a focused text or password box, so dismissing typing does not also
            // reset the tool.
            if (ReplyTextFieldFocused()) return;
            CancelReplyTextHighlight();
            SelectArtworkTool(ScreenshotTool.Select);
            args.Handled = true;
        };
        toolbar.KeyboardAccelerators.Add(escape);
        KeyboardAccelerator remove = new() { Key = VirtualKey.Delete };
        remove.Invoked += OnRemoveMarkInvoked;
        toolbar.KeyboardAccelerators.Add(remove);
        AddReplyCanvasText();
    }

    /// <summary>
    /// Switching tools drops any highlight scan and any unfinished drag, so a half-done gesture is
    /// never dispatched under the new tool.
    /// </summary>
    private void SelectArtworkTool(ScreenshotTool tool)
    {
        _tool = tool;
        CancelReplyTextHighlight();
        CancelArtworkGesture();
        RefreshArtworkControls();
    }

    /// <summary>
    /// Returns false when the canvas has no XamlRoot yet, because no focus can be looked up before
    /// it is in the tree.
    /// </summary>
    private bool ReplyTextFieldFocused()
    {
        XamlRoot root = _artworkCanvas.XamlRoot;
        if (root is not null)
        {
            object focused = FocusManager.GetFocusedElement(root);
            return focused is TextBox or PasswordBox;
        }
        return false;
    }

    /// <summary>
    /// Any pending text edit is committed first. Nothing happens if that fails or if no step or
    /// mark is selected. Otherwise the save keeps the current crop and every mark except the
    /// selected one.
    /// </summary>
    private async Task RemoveReplyMarkAsync()
    {
        if (!await FinishReplyTextAsync() || Selected is not { } step || _markId is not { } id)
        {
            return;
        }
        await SaveArtworkAsync(step, step.CustomCrop, step.Annotations.Where(mark => mark.Id != id).ToArray());
    }

    private async void ArtworkPressed(object sender, PointerRoutedEventArgs args)
    {
        // Presses are ignored while a save, text commit, background preview, highlight scan or
        // other gesture is running, or before the artwork, selection, fingerprint and canvas size
        // are all available.
        if (_busy || _committingReplyText || _backgroundPreview is not null ||
            _replyTextHighlightScan is not null || _artworkGesture is not null ||
            _artwork is not { } image ||
            Selected is not { } step || _artworkFingerprint is not { } export || !ArtworkSized())
        {
            return;
        }
        LogicalRect bounds = image.VisibleBounds;
        PointerPoint device = args.GetCurrentPoint(_artworkCanvas);
        LogicalPoint view = new(device.Position.X, device.Position.Y);
        // Only a left-button press, or any touch, that lands inside the visible part of the
        // composed image goes further.
        if ((!device.Properties.IsLeftButtonPressed && args.Pointer.PointerDeviceType != Microsoft.UI.Input.PointerDeviceType.Touch) ||
            !AnnotationCanvasEditing.ContainsVisiblePoint(view, _artwork.CompositionBounds, bounds, _artworkCanvas.ActualWidth, _artworkCanvas.ActualHeight))
        {
            return;
        }
        // A pending text edit takes the press: it is consumed to commit that edit, and no gesture
        // starts, so the user has to press again.
        if (_replyTextEdit is not null || InspectorTextChanged || _inspectorTextWrite is not null)
        {
            args.Handled = true;
            await FinishReplyTextAsync();
            return;
        }
        StepAnnotation mark = null;
        AnnotationCanvasOperation operation = AnnotationCanvasOperation.None;
        // Handles of the already selected mark win first. Other marks are then tested in reverse
        // list order, so a later mark that is drawn on top is found first. Pressing on empty space
        // clears the selection and starts no gesture.
        if (_tool == ScreenshotTool.Select)
        {
            StepAnnotation current = SelectedReplyMark();
            if (current is not null)
            {
                operation = AnnotationCanvasEditing.HitTestReplyHandle(current, view, _artwork.CompositionBounds,
                    _artworkCanvas.ActualWidth, _artworkCanvas.ActualHeight);
                if (operation != AnnotationCanvasOperation.None) mark = current;
            }
            if (mark is null)
            {
                foreach (StepAnnotation candidate in step.Annotations.AsEnumerable().Reverse())
                {
                    operation = HitTestReplyMark(candidate, view, _artwork.CompositionBounds);
                    if (operation != AnnotationCanvasOperation.None)
                    {
                        mark = candidate;
                        break;
                    }
                }
            }
            _markId = mark?.Id;
            RefreshArtworkControls();
            DrawArtworkOutline();
            if (mark is null) return;
        }
        // Direct manipulation is cancelled so the scroll viewer does not pan during the drag. If
        // capture fails, no gesture is recorded. Start and Current both begin at the press point,
        // and the fingerprint seen at press time travels with the gesture into the save.
        _artworkCanvas.CancelDirectManipulations();
        if (!_artworkCanvas.CapturePointer(args.Pointer)) return;
        LogicalPoint source = ArtworkSourcePoint(view, bounds);
        _artworkGesture = new(args.Pointer.PointerId, step, _tool, source, source, mark, operation, export);
        args.Handled = true;
    }

    /// <summary>
    /// Text and number marks are hit against their bounds grown by 8 view units on each side. Other
    /// kinds use the shared hit test. Any hit is reported as Move, so clicking a mark's body never
    /// resizes it; resizing only happens through the handles tested in ArtworkPressed.
    /// </summary>
    private AnnotationCanvasOperation HitTestReplyMark(
        StepAnnotation mark, LogicalPoint point, LogicalRect projection)
    {
        if (mark.Kind is AnnotationKind.Text or AnnotationKind.Number)
        {
            LogicalRect view = AnnotationCanvasEditing.SourceRectToView(
                ReplyPointMarkBounds(mark), projection,
                _artworkCanvas.ActualWidth, _artworkCanvas.ActualHeight);
            return point.X >= view.X - 8 && point.X <= view.X + view.Width + 8 &&
                point.Y >= view.Y - 8 && point.Y <= view.Y + view.Height + 8
                    ? AnnotationCanvasOperation.Move
                    : AnnotationCanvasOperation.None;
        }
        AnnotationCanvasOperation operation = AnnotationCanvasEditing.HitTest(
            mark, point, projection, _artworkCanvas.ActualWidth, _artworkCanvas.ActualHeight, 10, 8);
        return operation == AnnotationCanvasOperation.None ? operation : AnnotationCanvasOperation.Move;
    }

    private static LogicalRect ReplyPointMarkBounds(StepAnnotation mark)
    {
        if (mark.Kind == AnnotationKind.Text)
        {
            return StepPreviewRenderer.TextAnnotationBounds(mark);
        }

        // Number marks are circles around Start. For example, FontSize 20 gives radius 19 and a
        // 38×38 box, while FontSize 10 gives 9.5, which is raised to 14 for a 28×28 box.
        double radius = Math.Max(mark.FontSize * 0.95, 14);
        return new(mark.Start.X - radius, mark.Start.Y - radius, radius * 2, radius * 2);
    }

    /// <summary>
    /// Returns false when there is no gesture, the event comes from another pointer, there is no
    /// artwork, or the canvas is unsized. Otherwise it stores the new point in source coordinates
    /// on a copy of the gesture and redraws the outline.
    /// </summary>
    private bool ContinueArtworkGesture(PointerRoutedEventArgs args, bool preview = true)
    {
        ArtworkGesture gesture = _artworkGesture;
        if (gesture is null || gesture.Pointer != args.Pointer.PointerId ||
            _artwork is not { } image || !ArtworkSized())
        {
            return false;
        }
        LogicalRect bounds = image.VisibleBounds;
        Point point = args.GetCurrentPoint(_artworkCanvas).Position;
        _artworkGesture = gesture with { Current = ArtworkSourcePoint(new(point.X, point.Y), bounds) };
        DrawArtworkOutline();
        if (preview && _artworkGesture is { } moved)
        {
            QueueArtworkGesturePreview(moved);
        }
        args.Handled = true;
        return true;
    }

    private void ArtworkMoved(object sender, PointerRoutedEventArgs args) => ContinueArtworkGesture(args);

    private async void ArtworkReleased(object sender, PointerRoutedEventArgs args)
    {
        // On failure the gesture is cancelled only if it belongs to this pointer. Release passes
        // preview: false because the gesture is about to be saved rather than previewed.
        if (!ContinueArtworkGesture(args, preview: false) ||
            _artworkGesture is not { } gesture || _artwork is not { } image)
        {
            if (_artworkGesture?.Pointer == args.Pointer.PointerId) CancelArtworkGesture();
            return;
        }
        // The gesture is cleared before any await. The local copy carries the step, points and
        // fingerprint into the chosen branch.
        CancelArtworkGesture();
        CaptureStep base_ = gesture.Step;
        LogicalPoint start = gesture.Start;
        LogicalPoint end = gesture.Current;
        switch (gesture.Tool)
        {
            case ScreenshotTool.Crop:
                // The tool returns to Select only when the drag yields a crop and the save
                // succeeds.
                if (ProjectFraming.CropFromDrag(start, end, image.VisibleBounds) is { } crop &&
                    await SaveArtworkAsync(base_, crop, base_.Annotations, previewVersion: gesture.Fingerprint))
                {
                    SelectArtworkTool(ScreenshotTool.Select);
                }
                break;
            case ScreenshotTool.Select:
                if (gesture.Mark is { } current)
                {
                    // A tap on a text mark opens the canvas text editor instead of moving the
                    // mark.
                    if (current.Kind == AnnotationKind.Text && IsReplyCanvasTap(gesture, image.VisibleBounds))
                    {
                        ShowReplyCanvasText(gesture, current);
                        return;
                    }
                    StepAnnotation edited = ApplyGesture(current, gesture, image.VisibleBounds);
                    // A save is written only when ApplyGesture produced a different mark, so a
                    // click without movement writes nothing.
                    if (edited != current)
                    {
                        await SaveArtworkAsync(base_, base_.CustomCrop,
                            base_.Annotations.Select(mark => mark.Id == edited.Id ? edited : mark).ToArray(),
                            previewVersion: gesture.Fingerprint);
                    }
                }
                break;
            case ScreenshotTool.TextHighlight:
                await HighlightReplyTextAsync(gesture, image);
                break;
            default:
                await AddMarkAsync(gesture, image);
                break;
        }
    }

    private async Task AddMarkAsync(ArtworkGesture gesture, ScreenshotPng image)
    {
        // The tool is parsed by name into an AnnotationKind. Every tool that reaches this method
        // therefore needs a matching kind name, or Enum.Parse throws.
        AnnotationKind kind = Enum.Parse<AnnotationKind>(gesture.Tool.ToString());
        if (kind == AnnotationKind.Text)
        {
            // For text, only a tap opens the editor; a drag with the text tool adds nothing.
            if (IsReplyCanvasTap(gesture, image.VisibleBounds))
            {
                ShowReplyCanvasText(gesture, original: null);
            }
            return;
        }
        StepAnnotation mark = CreateReplyGestureMark(kind, gesture, image);
        if (mark is not null) await AddReplyMarkAsync(gesture, mark);
    }

    private StepAnnotation CreateReplyGestureMark(AnnotationKind kind, ArtworkGesture gesture, ScreenshotPng image)
    {
        // Null geometry means CreateFromGesture rejected the drag, and no mark is made. Otherwise
        // the default styling for the kind is kept and only Start and End come from the drag.
        StepAnnotation geometry = AnnotationCanvasEditing.CreateFromGesture(
            kind, gesture.Start, gesture.Current, image.SourceBounds, image.VisibleBounds, string.Empty);
        if (geometry is null) return null;
        return DefaultReplyMark(kind, image.SourceBounds, string.Empty) with
        {
            Start = geometry.Start,
            End = geometry.End
        };
    }

    private async Task<bool> AddReplyMarkAsync(ArtworkGesture gesture, StepAnnotation mark)
    {
        CaptureStep step = gesture.Step;
        // The new mark is appended last, so it draws on top and is hit-tested first. Its id is
        // passed so it becomes the selection after the save.
        if (!await SaveArtworkAsync(step, gesture.Step.CustomCrop,
            step.Annotations.Concat([mark]).ToArray(), gesture.Fingerprint, mark.Id))
        {
            return false;
        }

        SelectArtworkTool(ScreenshotTool.Select);
        return true;
    }

    private bool IsReplyCanvasTap(ArtworkGesture gesture, LogicalRect bounds)
    {
        LogicalPoint start = ViewPoint(gesture.Start, bounds);
        LogicalPoint end = ViewPoint(gesture.Current, bounds);
        // The check is done in view coordinates, so the 3-unit threshold holds on screen at any
        // zoom. For example, start (100,100) and end (102,103) is a tap, but end (104,100) is not.
        return Math.Abs(start.X - end.X) <= 3 && Math.Abs(start.Y - end.Y) <= 3;
    }

    private async Task<bool> SaveArtworkAsync(
        CaptureStep expected, LogicalRect? crop, IReadOnlyList<StepAnnotation> marks,
        ProjectFileFingerprint previewVersion = null, Guid? selectMark = null)
    {
        // The caption is saved first, and a failure there stops the artwork save. The closed flag
        // and the selected step are checked only after that await, because either can change while
        // it runs.
        ProjectFileFingerprint version = previewVersion ?? _artworkFingerprint;
        if (version is null || !await SaveCaptionAsync(false)) return false;
        if (_closed || Selected?.Id != expected.Id) return false;
        // The library receives the version the edit was based on. The second callback reselects
        // the same step and, when asked, the added mark.
        return await MutateReplyImageAsync(
            token => _library.SaveScreenshotReplyArtworkWithHistoryAsync(
                _item, expected, crop, marks, token, version),
            _ =>
            {
                if (selectMark is { } selectedMarkId)
                {
                    _markId = selectedMarkId;
                }
                return expected.Id;
            });
    }

    private void ArtworkCanceled(object sender, PointerRoutedEventArgs args)
    {
        // Cancels from any other pointer are ignored, so they cannot end a gesture they do not
        // own.
        if (_artworkGesture?.Pointer == args.Pointer.PointerId) CancelArtworkGesture();
    }
}
