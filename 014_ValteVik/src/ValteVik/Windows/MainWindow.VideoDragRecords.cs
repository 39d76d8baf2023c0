#region Using Directives

using Microsoft.UI;
using Microsoft.UI.Input;
using Microsoft.UI.Text;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using Windows.Graphics;
using Windows.Media.Core;
using Windows.Media.Playback;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.UI;
using WinRT.Interop;
using ValteVik.Windows.Update;
using ValteVik.Windows.Settings;
using ValteVik.Windows.Export;
using ValteVik.Windows.Integrations;
using Windows.Media.Editing;
using Windows.Foundation;
using ValteVik.Windows.Project;
using ValteVik.Windows.VideoCompositing;
using Windows.System;
using ValteVik.Windows.Capture;
using ValteVik.Windows.RegionPicker;
using ValteVik.Intelligence;

#endregion

namespace ValteVik.Windows
{
    #region Main Window

    /// <summary>
    /// Hosts ValteVik's main window.
    /// </summary>
    public sealed partial class MainWindow : Window
    {
        #region Nested Types

        // A caption drag keeps the pointer origin, display scale and time map
        // together with the trim state it started from.
        private sealed record VideoCaptionDrag(
            uint PointerId,
            OpenedProject Project,
            RecordingTrimState State,
            RecordingCaptionEntry Caption,
            CaptionGesture Gesture,
            Point Origin,
            double Scale,
            RecordingVideoTimeMap Map,
            double? DisplayedEdge,
            IReadOnlyList<RecordingCaption> Speech,
            RecordingExportSource Inputs,
            RecordingTimeRange? Range = null,
            bool Engaged = false);

        // A clip resize keeps the handle that captured the pointer, which clip
        // boundary is moved, and both the original and the draft clips.
        private sealed record VideoClipResize(
            uint PointerId,
            FrameworkElement Handle,
            Guid Id,
            bool Leading,
            Point Origin,
            VideoTimelineViewport Viewport,
            RecordingTrimState State,
            RecordingVideoClips Original,
            RecordingVideoClips Draft,
            bool Engaged = false);
        /// <summary>
        /// An export result pairs the exported file with the project it came from. Unavailable
        /// defaults to false, so a result built from only the project and file counts as available
        /// unless the caller sets the flag.
        /// </summary>
        private sealed record VideoExportResult(
            OpenedProject Project,
            RecordingExportedFile File,
            bool Unavailable = false);

        #endregion
    }

    #endregion
}
