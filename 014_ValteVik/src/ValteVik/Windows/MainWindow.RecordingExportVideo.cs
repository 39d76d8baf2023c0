/*
 * Small holder objects give the video export and editing handlers the values they need. The
 * time-range helpers test or trim clips and segments against one range. The camera layout preview
 * redraws a Skia bitmap into a WriteableBitmap while its dialog is open, and a timer drives it
 * when animations are on. The guards throw when an export result or a media file is no longer
 * current. The focus and media helpers recheck the window's state before they select a focus point
 * or show a dialog.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Imaging;
using SkiaSharp;
using ValteVik.Windows.Export;
using ValteVik.Windows.Project;
using Windows.UI.ViewManagement;

namespace ValteVik.Windows;

public sealed partial class MainWindow
{
    private sealed class TimeRangeFilter
    {
        public RecordingTimeRange range;

        internal bool Overlaps(RecordingVideoSegment segment) => segment.Intersect(range).HasValue;

        /// <summary>
        /// The strict comparisons treat ranges as half-open, so a clip that ends exactly at
        /// range.Start, or starts exactly at range.End, does not overlap.
        /// </summary>
        internal bool Overlaps(RecordingVideoClip clip) => clip.Start < range.End && clip.End > range.Start;
    }

    private sealed class TimeRangeClip
    {
        public RecordingTimeRange range;

        /// <summary>
        /// Returns null when there is no overlap, the same test that the segment overload of
        /// Overlaps uses.
        /// </summary>
        internal RecordingVideoSegment? Clip(RecordingVideoSegment segment) => segment.Intersect(range);
    }

    private sealed class CameraLayoutPreview
    {
        public RecordingCameraLayout selected;
        public MainWindow owner;
        public bool dialogActive;
        public bool animate;
        public DispatcherQueueTimer timer;
        public SKCanvas art;
        public int pixels;
        public int rows;
        public Stopwatch stopwatch;
        public Stream stream;
        public SKBitmap bitmap;
        public WriteableBitmap surface;
        public IReadOnlyList<CameraLayoutCard> cards;
        public Image image;
        public TextBlock text;

        /// <summary>
        /// Runs synchronously and returns an already completed task.
        /// </summary>
        internal Task SelectAsync(RecordingCameraLayout mode)
        {
            selected = mode;
            UpdateSelection();
            return Task.CompletedTask;
        }

        internal void Timer_Tick(DispatcherQueueTimer sender, object args)
        {
            Render();
        }

        internal void AnimationsEnabledChanged(UISettings sender, UISettingsAnimationsEnabledChangedEventArgs change)
        {
            // The change is queued on the dispatcher and checked again there, because the dialog
            // or window may have closed before the callback runs.
            owner.DispatcherQueue.TryEnqueue(() =>
            {
                if (!dialogActive || owner._windowClosed)
                    return;
                animate = sender.AnimationsEnabled;
                if (animate)
                    timer.Start();
                else
                    timer.Stop();
                Render();
            });
        }

        internal void Render()
        {
            if (!dialogActive || owner._windowClosed)
                return;
            // When animations are off, the time is fixed at 0, so the preview shows a still first
            // frame.
            RecordingCameraExample.Draw(art, pixels, rows, selected, animate ? stopwatch.Elapsed.TotalSeconds : 0d);
            // Rewinding to offset 0 makes each frame overwrite the previous pixels instead of
            // appending after them. Invalidate then makes the image redraw.
            stream.Position = 0;
            stream.Write(bitmap.GetPixelSpan());
            surface.Invalidate();
        }

        internal void UpdateSelection()
        {
            foreach (var card in cards)
                card.Select(card.Layout == selected);
            AutomationProperties.SetName(image, owner.CameraSceneTitle(selected));
            // Any layout not listed, including Cutout, falls back to the cutout text key.
            text.Text = owner.LicenseText(selected switch
            {
                RecordingCameraLayout.Fullscreen => "VideoCameraExampleFullscreen",
                RecordingCameraLayout.Split => "VideoCameraExampleSplit",
                RecordingCameraLayout.Overlay => "VideoCameraExampleOverlay",
                RecordingCameraLayout.Screen => "VideoCameraExampleScreen",
                _ => "VideoCameraExampleCutout"
            });
            // Redraws so that the preview matches the newly selected layout.
            Render();
        }
    }

    private sealed class VideoExportGuard
    {
        public MainWindow owner;
        public VideoExportResult result;

        internal void RequireCurrent()
        {
            // A stale result unwinds as a cancellation, and the file access check runs only after
            // the result is known to be current.
            if (!owner.IsCurrentVideoExportResult(result))
                throw new OperationCanceledException();
            result.File.RequireCurrentAccess();
        }
    }

    private sealed class VideoFocusMap
    {
        public RecordingVideoTimeMap map;
        public MainWindow owner;
    }

    private sealed class VideoFocusClip
    {
        public RecordingFocusClip clip;
        public VideoFocusMap focusMap;
    }

    private sealed class VideoFocusSpan
    {
        public RecordingTimeRange span;
        public VideoFocusClip focusClip;

        internal void Focus_Click(object sender, RoutedEventArgs args)
        {
            var map = focusClip.focusMap.map;
            var clip = focusClip.clip;
            // For example, with a span of 10 to 20 and a clip at 3 with a 1-second fade, the
            // output time of 4 is clamped to 10. The upper bound of 19.999 keeps the time inside
            // the span, and a null map gives a null time.
            double? time = map?.SourceTimeFor(Math.Clamp(map.OutputTimeFor(clip.Start + clip.FadeDuration), span.Start, span.End - Math.Min(0.001, span.Duration / 2d)));
            focusClip.focusMap.owner.SelectVideoFocus(clip.Id, time);
        }
    }

    private sealed class ClipPlacementFilter
    {
        public Guid selected;
        public Guid placement;

        internal bool IsSelectedClip(RecordingVideoClip clip) => clip.Id == selected;

        internal bool IsPlacement(RecordingMediaPlacement item) => item.Id == placement;
    }

    private sealed class VideoMediaPreview
    {
        public MainWindow owner;
        public OpenedProject project;
        public RecordingMediaAsset asset;

        internal async Task ShowAsync(ContentDialog dialog)
        {
            // Nothing is shown if the window closed, editing is no longer allowed, the project
            // changed, the inspector left Media, or the asset left the library.
            if (owner._windowClosed || !owner.CanEditVideo() || !owner.IsCurrentRecordingExportProject(project) ||
                owner._videoInspector != VideoInspector.Media ||
                owner._videoTrimState?.MediaLibrary?.Assets.Contains(asset) != true)
                return;
            // Stored before awaiting, because ShowAsync completes only when the dialog closes.
            owner._videoMediaPreview = dialog;
            await dialog.ShowAsync();
        }
    }

    private sealed class OwnedMediaCheck
    {
        public RecordingMediaFile recording;
        public RecordingMediaFile owned;

        internal void RequireCurrent()
        {
            // The recording file is checked first, and either failure stops the caller.
            recording.RequireCurrent();
            owned.RequireCurrent();
        }
    }

    private sealed partial class MediaPlacementRequest
    {
        public Guid id;
        public double time;
        public (string, ProjectMediaVersion?, double) asset;
        public MainWindow owner;
        public Guid next;
    }
}
