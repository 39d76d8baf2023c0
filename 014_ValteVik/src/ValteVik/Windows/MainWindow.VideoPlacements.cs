/*
 * Lets the user place recording media assets as rectangles on the project video and edit them, by
 * dragging on the canvas, through drag-and-drop from media cards, or through the inspector's
 * number fields. A canvas drag runs from BeginVideoPlacementDrag through MoveVideoPlacementDrag to
 * EndVideoPlacementDragAsync or CancelVideoPlacementDrag, with _videoPlacementGesture as the
 * shared state, so only one gesture runs at a time. The Can* properties stack their conditions,
 * each adding to the one before, so editing needs every condition that using placements needs.
 * RefreshVideoPlacementInspector rebuilds the row list only when the placement list or the library
 * changes, and otherwise only updates selection and enabled state.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Automation;
using ValteVik.Contracts;
using ValteVik.Windows.Project;
using System.Collections.Generic;
using ValteVik.Windows.Integrations;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Media.Playback;
using Windows.Storage;
using Windows.ApplicationModel.DataTransfer;
using System.Linq;
using Media = Windows.Media;

namespace ValteVik.Windows
{
    public sealed partial class MainWindow
    {
        /// <summary>
        /// Starts a move or resize gesture on a placement rectangle. While another inspector is
        /// showing, the first press only switches to the Media inspector and selects the rectangle.
        /// It returns without capturing the pointer, so a second press is needed to drag.
        /// </summary>
        private void BeginVideoPlacementDrag(Grid host, PointerRoutedEventArgs args,
            Guid id, bool resize)
        {
            // Null when there is no trim state, no placement list or no placement with this id;
            // the guard below then exits.
            var before = _videoTrimState?.Placements?.Items.FirstOrDefault(item => item.Id == id);
            PlacementPreview preview;
            if (args.Handled || !CanSelectVideoPlacementOnCanvas || _videoPlacementGesture != null
                || !args.GetCurrentPoint(host).Properties.IsLeftButtonPressed
                || before == null || !_videoPlacementPreviews.TryGetValue(id, out preview))
                return;

            // The event is marked handled before the inspector check and before the capture
            // attempt, so the press never reaches other handlers, even when no gesture starts.
            args.Handled = true;
            if (_videoInspector != VideoInspector.Media)
            {
                // A first interaction with a rectangle should reveal its
                // controls without immediately changing the layout or video.
                SetVideoInspector(VideoInspector.Media);
                SelectVideoPlacement(before, false);
                return;
            }
            if (!host.CapturePointer(args.Pointer)) return;
            var point = args.GetCurrentPoint(PlaybackMediaOverlay).Position;
            // The stored rectangle is fitted to the overlay's current size and becomes both Before
            // and Draft. A press with no movement therefore leaves them equal, and nothing is
            // committed on release.
            var draft = before with { Rect = before.Fit(
                PlaybackMediaOverlay.ActualWidth, PlaybackMediaOverlay.ActualHeight,
                preview.Asset) };
            _videoPlacementGesture = new PlacementGesture(host, args.Pointer.PointerId,
                point, draft, draft, preview.Asset, preview.File)
            { Resize = resize };
            SelectVideoPlacement(before, false);
        }

        /// <summary>
        /// Recomputes the draft from Before and the total offset from the anchor, not from the
        /// previous move, so moving the pointer back to the anchor restores the starting rectangle.
        /// </summary>
        private void MoveVideoPlacementDrag(object sender, PointerRoutedEventArgs args)
        {
            var gesture = _videoPlacementGesture;
            if (gesture == null || gesture.Pointer != args.Pointer.PointerId) return;
            // Conditions such as playback resuming can end the drag in the middle of the gesture.
            // The gesture is then dropped without committing, and the preview is redrawn from the
            // stored state.
            if (!CanDragVideoPlacements)
            {
                CancelVideoPlacementDrag();
                DrawVideoPlacementPreview(_playbackSession);
                return;
            }
            // The rectangle coordinates are fractions of the overlay, while dx and dy are in
            // pixels. Both branches below convert pixels to fractions by dividing by the overlay
            // size.
            var original = gesture.Before.Rect;
            var point = args.GetCurrentPoint(PlaybackMediaOverlay).Position;
            var dx = point.X - gesture.Anchor.X;
            var dy = point.Y - gesture.Anchor.Y;
            // A small hand tremor should not make a view modification.
            if (Math.Abs(dx) + Math.Abs(dy) < 2 && gesture.Draft == gesture.Before) return;

            var width = PlaybackMediaOverlay.ActualWidth;
            var height = PlaybackMediaOverlay.ActualHeight;
            // For a resize, the drag vector is projected onto the rectangle's pixel diagonal to
            // get the scale. Example: a 0.5×0.5 rectangle on a 400×200 overlay is 200×100 pixels,
            // and a drag of (20, 10) gives 1 + (4000 + 1000) / (40000 + 10000) = 1.1. For a move,
            // a drag of dx = 40 on a 400-pixel-wide overlay adds 0.1 to X.
            var rect = gesture.Resize
                ? RecordingMediaPlacement.Resize(original,
                    1 + ((dx * original.Width * width + dy * original.Height * height)
                        / (Math.Pow(original.Width * width, 2) + Math.Pow(original.Height * height, 2))))
                : RecordingMediaPlacement.Move(original,
                    original.X + dx / width, original.Y + dy / height);
            gesture.Draft = gesture.Before with { Rect = rect };
            DrawVideoPlacementPreview(_playbackSession);
            args.Handled = true;
        }

        /// <summary>
        /// Only the host and pointer that started the gesture can finish it.
        /// </summary>
        private async Task EndVideoPlacementDragAsync(Grid host, PointerRoutedEventArgs args)
        {
            var gesture = _videoPlacementGesture;
            if (gesture == null || gesture.Host != host || gesture.Pointer != args.Pointer.PointerId) return;
            // The gesture field is cleared before the await, so pointer events that arrive during
            // the commit find no active gesture.
            _videoPlacementGesture = null;
            host.ReleasePointerCapture(args.Pointer);
            args.Handled = true;

            if (gesture.Before != gesture.Draft)
                await CommitVideoPlacementAsync(gesture.Draft, gesture.Asset, false,
                    gesture.File);
            DrawVideoPlacementPreview(_playbackSession);
        }

        /// <summary>
        /// Returns true only if a gesture was active. All pointer captures on the host are
        /// released, not just the one for the gesture's pointer.
        /// </summary>
        private bool CancelVideoPlacementDrag()
        {
            var gesture = _videoPlacementGesture;
            _videoPlacementGesture = null;
            gesture?.Host.ReleasePointerCaptures();
            return gesture != null;
        }

        private void ClearVideoPlacementPreview()
        {
            CancelVideoPlacementDrag();
            // The keys are copied first because RemoveVideoPlacementPreview changes the dictionary
            // during the loop.
            foreach (var id in _videoPlacementPreviews.Keys.ToArray())
                RemoveVideoPlacementPreview(id);
        }

        /// <summary>
        /// The entry leaves the dictionary first, so a second call for the same id does nothing.
        /// Once the window has closed, the overlay is not touched.
        /// </summary>
        private void RemoveVideoPlacementPreview(Guid id)
        {
            if (!_videoPlacementPreviews.Remove(id, out var preview)) return;
            if (!_windowClosed) PlaybackMediaOverlay.Children.Remove(preview.Frame);
            // The nested finally blocks make the source's disposal run even if clearing or
            // disposing the player throws. Only errors that IsVideoEditError accepts are logged;
            // any other error propagates.
            try
            {
                try
                {
                    if (preview.Player is { } player)
                    {
                        try { player.Source = null; }
                        finally { player.Dispose(); }
                    }
                }
                finally { preview.Source?.Dispose(); }
            }
            catch (Exception error) when (IsVideoEditError(error))
            {
                System.Diagnostics.Trace.TraceWarning(
                    "Could not release a canvas media preview: {0}", error.Message);
            }
        }

        private RecordingMediaPlacement? SelectedVideoPlacement =>
            _videoTrimState?.Placements?.Items.FirstOrDefault(item =>
                item.Id == _selectedVideoPlacement);

        /// <summary>
        /// Selection counts only while the project video and the Media inspector are showing.
        /// </summary>
        private bool HasVideoPlacementSelection => ShowingProjectVideo
            && _videoInspector == VideoInspector.Media && SelectedVideoPlacement != null;

        /// <summary>
        /// Dialogs, imports, saving, exit, full screen and focus picking all block placements, and
        /// so does a missing library or placement list or a video with no positive duration.
        /// </summary>
        private bool CanUseVideoPlacements => !_windowClosed && !VideoIsFullScreen
            && !_savingVideoEdit && !_applicationExitInProgress && !_licenseDialogOpen
            && !_videoMediaPreviewOpen && _videoMediaImport == null && ShowingProjectVideo
            && ProjectPanel.Visibility == Visibility.Visible && _videoFocusPick == null
            && _videoTrimState?.MediaLibrary != null && _videoTrimState.Placements != null
            && OriginalVideoDuration() > 0 && CanEditVideo();

        private bool CanEditVideoPlacements => CanUseVideoPlacements
            && _videoInspector == VideoInspector.Media;

        // A highlighted rectangle is still a feature control, so it remains
        // usable while the video is deliberately stopped between transitions.
        private bool CanSelectVideoPlacementOnCanvas => CanUseVideoPlacements
            && !VideoPlaybackTransitionPending
            && _playbackSession?.PlaybackState == Media.Playback.MediaPlaybackState.Paused;

        // Dragging a row changes the edited project state and therefore waits
        // for stable preview playback.
        private bool CanDragVideoPlacements => CanSelectVideoPlacementOnCanvas
            && _videoInspector == VideoInspector.Media;

        /// <summary>
        /// The canvas size in pixels used by the inspector fields. Resolving needs an aspect, a
        /// custom size or a natural video size. When none of these is known, default is returned,
        /// and the inspector hides its fields.
        /// </summary>
        private RecordingCanvasSize VideoPlacementCanvas
        {
            get
            {
                var canvas = VisibleVideoCanvas;
                if (canvas.Aspect == default && !canvas.CustomSize.HasValue && (_playbackSession == null
                    || _playbackSession.NaturalVideoWidth == 0 || _playbackSession.NaturalVideoHeight == 0))
                    return default;
                return canvas.Resolve(_playbackSession?.NaturalVideoWidth ?? 0,
                    _playbackSession?.NaturalVideoHeight ?? 0);
            }
        }

        private void InitializeVideoPlacements()
        {
            VideoPlacementsTitle.Text = LicenseText("VideoPlacementsTitle");
            VideoPlacementWidth.Header = LicenseText("VideoPlacementWidth");
            VideoPlacementHeight.Header = LicenseText("VideoPlacementHeight");
            VideoPlacementStart.Header = LicenseText("VideoPlacementStart");
            VideoPlacementLength.Header = LicenseText("VideoPlacementLength");
            VideoPlacementRemove.Content = LicenseText("VideoPlacementRemove");
            ToolTipService.SetToolTip(VideoPlacementRemove, LicenseText("VideoPlacementRemoveHelp"));
            // The same six inputs are wired here and later enabled or disabled together in
            // RefreshVideoPlacementInspector.
            foreach (var input in VideoPlacementInputs())
                input.ValueChanged += async (NumberBox box, NumberBoxValueChangedEventArgs args) =>
                    await ApplyVideoPlacementFieldAsync(args.NewValue, box);
            VideoPlacementRemove.Click += async (_, _) => await RemoveSelectedVideoPlacementAsync();
            // The inspector takes a quarter of the panel width, kept between 224 and 350. For
            // example, 1200 gives 300, 800 gives 224 and 1600 gives 350.
            VideoWorkspacePanels.SizeChanged += (_, args) =>
                VideoPlacementInspector.Width = Math.Clamp(args.NewSize.Width * .25, 224, 350);
            ProjectVideoCanvas.DragOver += (_, args) =>
            {
                // Drags from other sources are left alone. A placement drag shows a "none" cursor
                // whenever dragging is currently not allowed.
                if (_draggingRecordingAsset != null && args.DataView.Contains(PlacementDragFormat))
                    args.AcceptedOperation = CanDragVideoPlacements
                        ? DataPackageOperation.Copy : DataPackageOperation.None;
            };
            ProjectVideoCanvas.Drop += async (_, args) =>
            {
                if (!CanDragVideoPlacements || _draggingRecordingAsset is not { } asset
                    || !args.DataView.Contains(PlacementDragFormat)) return;
                // The asset comes from the field set in DragStarting, not from the data package.
                // The field is cleared before the bounds check, so a drop outside the canvas also
                // ends the drag.
                _draggingRecordingAsset = null;
                var point = args.GetPosition(ProjectVideoCanvas);
                var width = ProjectVideoCanvas.ActualWidth;
                var height = ProjectVideoCanvas.ActualHeight;
                if (width <= 0 || height <= 0 || point.X < 0 || point.X > width
                    || point.Y < 0 || point.Y > height) return;
                args.Handled = true;
                // The drop point is converted to fractions of the canvas. For example, (300, 150)
                // on a 600×300 canvas becomes (0.5, 0.5).
                await AddVideoPlacementAsync(asset, new LogicalPoint(point.X / width, point.Y / height));
            };
        }

        /// <summary>
        /// Makes a media card draggable onto the canvas. The check in DragStarting runs when the
        /// drag starts, so a card set up while editing was off can still be dragged later.
        /// </summary>
        private void SetVideoMediaDrag(Button card, RecordingMediaAsset asset)
        {
            card.CanDrag = true;
            card.DragStarting += (_, args) =>
            {
                args.Cancel = !CanDragVideoPlacements;
                if (args.Cancel) return;
                _draggingRecordingAsset = asset;
                args.Data.RequestedOperation = DataPackageOperation.Copy;
                // The id in "D" form marks the data package as a placement drag. The Drop handler
                // checks for the format but reads the asset from _draggingRecordingAsset.
                args.Data.SetData(PlacementDragFormat, asset.Id.ToString("D"));
            };
            card.DropCompleted += (_, _) => _draggingRecordingAsset = null;
        }

        private void RefreshVideoPlacementInspector(RecordingMediaLibrary? library)
        {
            var placements = _videoTrimState?.Placements;
            var selected = SelectedVideoPlacement;
            bool edit = CanEditVideoPlacements;
            // The rows are rebuilt only when the placement list or the library is a different
            // instance. Changes made within the same instance do not rebuild the rows.
            if (!ReferenceEquals(_shownVideoPlacements, placements)
                || !ReferenceEquals(_shownPlacementLibrary, library))
            {
                _shownVideoPlacements = placements;
                _shownPlacementLibrary = library;
                VideoPlacementRows.Children.Clear();
                foreach (var item in placements?.Items
                    ?? Array.Empty<RecordingMediaPlacement>())
                {
                    var asset = library?.Assets.FirstOrDefault(candidate => candidate.Id == item.AssetId);
                    // Placements whose asset is missing from the library get no row.
                    if (asset == null) continue;
                    var name = LicenseText("VideoPlacementAt", asset.Name, FormatTime(item.Start));
                    var thumbnail = new Image
                    {
                        Width = 50,
                        Height = 30,
                        Stretch = Stretch.UniformToFill
                    };
                    // The thumbnail loads lazily when the image is first loaded, and only when the
                    // opened project has a recording path to resolve the asset file against.
                    if (_openedProject is { } project && project.RecordingPath is { } recording)
                        thumbnail.Loaded += async (_, _) =>
                            await LoadVideoMediaThumbnailAsync(
                                project, thumbnail, asset.PathBeside(recording));
                    var label = new StackPanel { Spacing = 2 };
                    label.Children.Add(new TextBlock
                    {
                        Text = asset.Name,
                        TextTrimming = TextTrimming.CharacterEllipsis,
                        FontWeight = Microsoft.UI.Text.FontWeights.SemiBold
                    });
                    label.Children.Add(new TextBlock
                    {
                        Text = FormatTime(item.Start),
                        FontSize = 11,
                        Foreground = InspectorGray
                    });
                    var state = new FontIcon
                    {
                        Glyph = "\uE73E",
                        FontSize = 12,
                        Foreground = App.AccentTextBrush,
                        Visibility = Visibility.Collapsed
                    };
                    var content = new Grid { ColumnSpacing = 8 };
                    content.ColumnDefinitions.Add(
                        new ColumnDefinition { Width = GridLength.Auto });
                    content.ColumnDefinitions.Add(
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    content.ColumnDefinitions.Add(
                        new ColumnDefinition { Width = GridLength.Auto });
                    Grid.SetColumn(label, 1);
                    Grid.SetColumn(state, 2);
                    content.Children.Add(thumbnail);
                    content.Children.Add(label);
                    content.Children.Add(state);
                    // The Tag holds the placement id, which the update loop below uses to match
                    // rows to the selection.
                    var row = new Button
                    {
                        Content = content,
                        Tag = item.Id,
                        HorizontalAlignment = HorizontalAlignment.Stretch,
                        HorizontalContentAlignment = HorizontalAlignment.Stretch
                    };
                    AutomationProperties.SetName(row, name);
                    ToolTipService.SetToolTip(row, name);
                    row.Click += (_, _) =>
                    {
                        // Editability is checked again at click time because the row may have been
                        // built under different conditions.
                        if (CanEditVideoPlacements) SelectVideoPlacement(item, true);
                    };
                    VideoPlacementRows.Children.Add(row);
                }
            }
            // Keep selection feedback and command availability current between
            // the odd row-list rebuilds without recreating every row on each
            // CTI tick or resize.
            foreach (var row in VideoPlacementRows.Children.OfType<Button>())
            {
                row.IsEnabled = edit;
                bool isSelected = row.Tag is Guid id && id == selected?.Id;
                row.Background = isSelected ? InspectorSelection : InspectorCard;
                // This matches the three-child layout built above, where the check icon is the
                // third child.
                if (row.Content is Grid content && content.Children is { Count: 3 } children
                    && children[2] is FontIcon state)
                    state.Visibility = isSelected ? Visibility.Visible : Visibility.Collapsed;
                AutomationProperties.SetItemStatus(
                    row, isSelected ? LicenseText("VideoPlacementSelected") : string.Empty);
            }

            bool hasPlacements = placements?.HasItems == true;
            VideoPlacementHint.Visibility = selected == null ? Visibility.Visible : Visibility.Collapsed;
            // The hint text depends on the placement list: it warns when the list is null, asks
            // for a selection when the list has items, and reports an empty list otherwise.
            VideoPlacementHint.Text = LicenseText(placements == null
                ? "VideoMediaCannotRead"
                : hasPlacements ? "VideoPlacementSelect" : "VideoPlacementEmpty");
            VideoPlacementRemove.IsEnabled = edit;

            var canvas = VideoPlacementCanvas;
            // The fields are hidden, and their cache is reset, when nothing is selected, the
            // canvas size is unknown or the selected asset is not in the library.
            if (selected == null || canvas.Width == 0 || canvas.Height == 0
                || library?.Assets.FirstOrDefault(candidate => candidate.Id == selected.AssetId) is not { } selectedAsset)
            {
                _shownPlacementFields = null;
                VideoPlacementFields.Visibility = Visibility.Collapsed;
                return;
            }
            VideoPlacementFields.Visibility = Visibility.Visible;
            var rect = selected.Fit(canvas.Width, canvas.Height, selectedAsset);
            // A rectangle fitted to zero width or height keeps the fields visible but read-only.
            bool fieldEdit = edit && rect.Width > 0 && rect.Height > 0;
            foreach (var box in VideoPlacementInputs()) box.IsEnabled = fieldEdit;
            // The values are rewritten only when the selected placement or the canvas size
            // changes. Record equality on the placement means any edit to it also triggers a
            // rewrite.
            if (_shownPlacementFields.HasValue && _shownPlacementFields.Value.Item1 == selected
                && _shownPlacementFields.Value.Item2 == canvas) return;
            _shownPlacementFields = (selected, canvas);
            // While set, this flag makes ApplyVideoPlacementFieldAsync ignore the ValueChanged
            // events raised by these assignments. The finally block clears it even if a setter
            // throws.
            _showingPlacementValues = true;
            try
            {
                // The fractions are shown as pixels rounded to two decimals. For example, X = 0.25
                // on a 1920-wide canvas shows 480.
                VideoPlacementX.Value = Math.Round(rect.X * canvas.Width, 2);
                VideoPlacementY.Value = Math.Round(rect.Y * canvas.Height, 2);
                VideoPlacementWidth.Value = Math.Round(rect.Width * canvas.Width, 2);
                VideoPlacementHeight.Value = Math.Round(rect.Height * canvas.Height, 2);
                VideoPlacementStart.Value = selected.Start;
                VideoPlacementLength.Value = selected.Duration;
            }
            finally { _showingPlacementValues = false; }
        }

        /// <summary>
        /// A new array is built on each call. The order only matters to code that indexes into it.
        /// </summary>
        private NumberBox[] VideoPlacementInputs() => new[]
        {
            VideoPlacementX, VideoPlacementY, VideoPlacementWidth,
            VideoPlacementHeight, VideoPlacementStart, VideoPlacementLength
        };
    }
}
