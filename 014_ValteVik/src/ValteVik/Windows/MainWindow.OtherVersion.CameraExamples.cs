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
            // The settings event can arrive off the UI thread. The timer and bitmap are used only
            // after the work is moved to the dispatcher, and the dialog may have closed by then.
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
            // No frame is drawn once the dialog or window has closed.
            if (!dialogActive || owner._windowClosed)
                return;
            // With animations off, time is fixed at zero, so the preview shows one still frame.
            RecordingCameraExample.Draw(art, pixels, rows, selected, animate ? stopwatch.Elapsed.TotalSeconds : 0d);
            // Rewind so each frame overwrites the surface buffer from its start instead of
            // appending.
            stream.Position = 0;
            stream.Write(bitmap.GetPixelSpan());
            surface.Invalidate();
        }

        internal void UpdateSelection()
        {
            foreach (var card in cards)
                card.Select(card.Layout == selected);
            AutomationProperties.SetName(image, owner.CameraSceneTitle(selected));
            text.Text = owner.LicenseText(selected switch
            {
                RecordingCameraLayout.Fullscreen => "VideoCameraExampleFullscreen",
                RecordingCameraLayout.Split => "VideoCameraExampleSplit",
                RecordingCameraLayout.Overlay => "VideoCameraExampleOverlay",
                RecordingCameraLayout.Screen => "VideoCameraExampleScreen",
                _ => "VideoCameraExampleCutout"
            });
            Render();
        }
    }
}
