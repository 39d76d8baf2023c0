/*
 * Nested types that carry state for the main window's video preview and editing code. The records
 * bundle the values a pointer gesture or a slider edit needs, so one object can be passed from the
 * start of the gesture to where it is handled. The placement classes pair a media asset with the
 * preview controls built for it, and with the mutable draft placement changed while it is dragged.
 * FilmstripSession holds the frame readers, tiles and a size-limited frame cache for one source
 * path, along with the images still waiting for each frame time.
 */
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;
using System.Security.Cryptography;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Input;
using Microsoft.UI.Windowing;
using Microsoft.UI.Composition.SystemBackdrops;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Shapes;
using Microsoft.Graphics.Canvas;
using ValteVik.Contracts;
using ValteVik.Windows.Integrations;
using ValteVik.Windows.Capture;
using ValteVik.Windows.Export;
using ValteVik.Windows.Licensing;
using ValteVik.Windows.Project;
using ValteVik.Windows.RegionPicker;
using ValteVik.Windows.Update;
using ValteVik.Windows.VideoCompositing;
using ValteVik.Windows.Services;
using ValteVik.Windows.Settings;
using global::Windows.ApplicationModel.DataTransfer;
using global::Windows.Foundation;
using global::Windows.Graphics.Imaging;
using global::Windows.Graphics.Capture;
using global::Windows.Media.Capture;
using global::Windows.Media.Core;
using global::Windows.Media.MediaProperties;
using global::Windows.Media.Playback;
using global::Windows.Storage;
using global::Windows.Storage.Pickers;
using global::Windows.Storage.Streams;
using global::Windows.UI;
using Windows.Graphics;
using Windows.Storage.Pickers.Provider;
using System.Text.Json;
using System.Net.Mail;
using WinRT.Interop;

namespace ValteVik.Windows;

[SuppressMessage("Reliability", "CA1001:Types that own disposable fields should be disposable", Justification = "The application object owns this window for the application lifetime and disposes all managed resources explicitly.")]
public sealed partial class MainWindow : Window
{
    /// <summary>
    /// Bundles the project, trim state, chosen time, playback session and input file for one focus
    /// pick; ClipId is nullable, so a pick may refer to no clip.
    /// </summary>
    private sealed record VideoFocusPick(
        OpenedProject Project,
        RecordingTrimState State,
        Guid? ClipId,
        double Time,
        MediaPlaybackSession Session,
        RecordingMediaFile Input);

    /// <summary>
    /// Captures the values fixed when a focus-clip edge drag starts: the dragged handle, the
    /// pointer that owns the drag, the starting X and edge position, the viewport, and the time map
    /// used to convert between positions and times.
    /// </summary>
    private sealed record VideoFocusResize(
        OpenedProject Project,
        RecordingTrimState State,
        Guid ClipId,
        bool Leading,
        Border Handle,
        uint PointerId,
        double OriginX,
        double DisplayedEdge,
        VideoTimelineViewport Viewport,
        RecordingVideoTimeMap Map,
        RecordingMediaFile Input);

    /// <summary>
    /// Pairs the manifest the session is expected to hold with the manifest to write, plus
    /// screenshot fingerprints keyed by string.
    /// </summary>
    private sealed record RecordingStepEdit(
        SessionManifest Expected,
        SessionManifest Target,
        IReadOnlyDictionary<string, ProjectFileFingerprint> Screenshots)
    {
        /// <summary>
        /// Swaps Expected and Target with a with-expression and keeps the same Screenshots map, so
        /// reversing twice gives a record equal to the original.
        /// </summary>
        internal RecordingStepEdit Reverse() => this with { Expected = Target, Target = Expected };
    }

    /// <summary>
    /// Links a media asset and its file to the grid that shows it, and to the optional image or
    /// video controls created for it.
    /// </summary>
    private sealed class PlacementPreview
    {
        public PlacementPreview(Grid frame, RecordingMediaAsset asset, RecordingMediaFile file)
        {
            Frame = frame;
            Asset = asset;
            File = file;
            // Starts at 1 until a caller sets a different rate.
            PlaybackRate = 1;
            // Not hit-testable, so pointer input passes through the outline to the elements
            // beneath it; it stays collapsed until shown.
            Outline = new Border
            {
                BorderThickness = new Thickness(1),
                BorderBrush = App.AccentTextBrush,
                IsHitTestVisible = false,
                Visibility = Visibility.Collapsed
            };
            // A 13 by 13 square pinned to the bottom-right corner of its container, also collapsed
            // at first.
            Handle = new Border
            {
                Width = 13,
                Height = 13,
                Background = App.AccentBrush,
                CornerRadius = new CornerRadius(2),
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Bottom,
                Visibility = Visibility.Collapsed
            };
        }
        public Grid Frame { get; }
        public RecordingMediaAsset Asset { get; }
        public RecordingMediaFile File { get; }
        /// <summary>
        /// These stay null until the matching image or video controls are created; Ready is false
        /// until set.
        /// </summary>
        public Image? Image { get; set; }
        public MediaPlayerElement? Video { get; set; }
        public MediaPlayer? Player { get; set; }
        public MediaSource? Source { get; set; }
        public bool Ready { get; set; }
        public double PlaybackRate { get; set; }
        public Border Outline { get; }
        public Border Handle { get; }
    }

    /// <summary>
    /// State for one placement drag on a host grid, tied to the pointer id that started it and the
    /// point where it began.
    /// </summary>
    private sealed class PlacementGesture
    {
        public PlacementGesture(
            Grid host,
            uint pointer,
            Point anchor,
            RecordingMediaPlacement before,
            RecordingMediaPlacement draft,
            RecordingMediaAsset asset,
            RecordingMediaFile file)
        {
            Host = host;
            Pointer = pointer;
            Anchor = anchor;
            // Before is fixed for the whole gesture, while Draft can be replaced as the pointer
            // moves, so the two can be compared when the gesture ends.
            Before = before;
            Asset = asset;
            File = file;
            Draft = draft;
        }

        public Grid Host { get; }
        public uint Pointer { get; }
        public Point Anchor { get; }
        public RecordingMediaPlacement Before { get; }
        public RecordingMediaAsset Asset { get; }
        public RecordingMediaFile File { get; }
        public RecordingMediaPlacement Draft { get; set; }
        /// <summary>
        /// False unless set, so a new gesture is not a resize until marked as one.
        /// </summary>
        public bool Resize { get; set; }
    }

    /// <summary>
    /// CanEdit is a delegate, so whether editing is allowed is checked when it is invoked, not when
    /// the draft is created.
    /// </summary>
    private sealed record VideoStyleSliderDraft(
        Slider Slider,
        OpenedProject Project,
        RecordingTrimState State,
        RecordingCanvas Canvas,
        Func<bool> CanEdit);

    private sealed class FilmstripSession
    {
        /// <summary>
        /// Readers are assigned after construction, and the tile list, frame cache and
        /// pending-image map all start empty.
        /// </summary>
        public FilmstripSession(string sourcePath, CancellationTokenSource cancellation, RecordingCameraPreview? camera = null)
        {
            SourcePath = sourcePath;
            Cancellation = cancellation;
            Camera = camera;
            Tiles = [];
            Frames = [];
            Pending = [];
        }

        public string SourcePath { get; }
        public CancellationTokenSource Cancellation { get; }
        public VideoFilmstripFrameReader? Reader { get; set; }
        public RecordingCameraPreview? Camera { get; }
        public CameraFilmstripFrameReader? CameraReader { get; set; }
        public TimeSpan Tolerance { get; set; }
        public bool Loading { get; set; }
        public bool Unavailable { get; set; }
        public IReadOnlyList<VideoFilmstripTile> Tiles { get; set; }
        public Dictionary<TimeSpan, BitmapImage> Frames { get; }
        public Dictionary<TimeSpan, List<Image>> Pending { get; }
        private readonly Queue<TimeSpan> _frameOrder = [];
        /// <summary>
        /// Dictionary.Add throws if the time is already present, so each time may be stored only
        /// once. The queue keeps insertion order, so when the count passes MaximumFilmstripFrames
        /// the oldest stored frame is evicted. For example, with a limit of 3, the fourth Store
        /// call removes the first frame stored.
        /// </summary>
        public void Store(TimeSpan time, BitmapImage bitmap)
        {
            Frames.Add(time, bitmap);
            _frameOrder.Enqueue(time);
            if (Frames.Count > MaximumFilmstripFrames)
                Frames.Remove(_frameOrder.Dequeue());
        }
    }
}
