/*
 * Defines the row model for a project library preview: a library item together with its title and
 * summary text, a fill brush, an accent colour and a visibility value. Every member is init-only,
 * so a row is built in one object initializer and does not change afterwards.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.Graphics.Canvas;
using Microsoft.UI.Input;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Text;
using ValteVik.Contracts;
using ValteVik.Intelligence;
using ValteVik.Windows.Services;
using ValteVik.Windows.Export;
using ValteVik.Windows.Integrations;
using ValteVik.Windows.RegionPicker;
using ValteVik.Windows.Licensing;
using ValteVik.Windows.Project;
using ValteVik.Windows.Settings;
using ValteVik.Windows.Storage;
using ValteVik.Windows.Update;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;
using System.Numerics;
using System.Runtime.ExceptionServices;
using System.Text.Json;
using Windows.Foundation;
using Windows.Graphics;
using Windows.Graphics.Imaging;
using Windows.Media.Core;
using Windows.Media.Effects;
using Windows.Media.Editing;
using Windows.Media.Transcoding;
using Windows.Media.Playback;
using Windows.Media.Capture;
using Windows.Media.Capture.Frames;
using Windows.Media.Devices;
using Windows.Media.SpeechRecognition;
using Windows.ApplicationModel.DataTransfer;
using Windows.Foundation.Metadata;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.Storage.Streams;
using Windows.System;
using Windows.UI;
using Windows.UI.Text;
using WinRT.Interop;

namespace ValteVik.Windows;

[SuppressMessage("Reliability", "CA2012:Use ValueTasks correctly", Justification = "This generated MetadataUpdateHandler callback always completes and observes every awaited task.")]
public sealed partial class MainWindow : Window
{
    /// <summary>
    /// The `null!` initializers only silence nullable warnings. Nothing checks that `Project`,
    /// `Title`, `Summary` and `PreviewFill` were set, so any code that creates a row must supply
    /// all four.
    /// </summary>
    private sealed class ProjectLibraryPreviewRow
    {
        public ValteVik.Windows.Project.ProjectLibraryItem Project { get; init; } = null!;
        public string Title { get; init; } = null!;
        public string Summary { get; init; } = null!;
        public Brush PreviewFill { get; init; } = null!;
        public Color AccentColor { get; init; }
        /// <summary>
        /// Held as a `Visibility` rather than a bool, so it can be applied directly to an element's
        /// `Visibility`.
        /// </summary>
        public Visibility PendingVisibility { get; init; }
    }
}
