/*
 * Declares the audio-ducking setting type for a video clip, with one shared instance named
 * `Unchanged`.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using ValteVik.Contracts;
using System.Net.Mail;
using ValteVik.Windows.Services;
using ValteVik.Windows.Storage;
using Windows.ApplicationModel.DataTransfer;
using Windows.Media.Core;
using Windows.Media.Playback;
using Windows.Media.Transcoding;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.Storage.Streams;
using System.Diagnostics.CodeAnalysis;
using Microsoft.UI.Input;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Shapes;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Input;
using Windows.Media.Effects;
using Microsoft.UI.Xaml.Media;
using ValteVik.Windows.Services;
using Windows.Storage.Streams;

namespace ValteVik.Windows;

public sealed partial class MainWindow
{
    /// <summary>
    /// `Unchanged` is created once, when the type is first initialized, and the getter returns that
    /// same instance on every access. Comparing a value against it by reference therefore
    /// identifies this default.
    /// </summary>
    private sealed class VideoClipAudioDucking
    {
        public static VideoClipAudioDucking Unchanged { get; } = new();
    }
}
