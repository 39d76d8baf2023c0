/*
 * Declares nested helper types of the main window: a playback wrapper that opens a recording and
 * checks its length and SHA-256 hash against an expected fingerprint before building a media
 * source, plus records that bundle overlay flags, preview inputs, retention rows and tutorial
 * export choices. The wrapper owns the opened file, the read stream and the playback item
 * together. OpenAsync either returns all three bundled or disposes whatever it acquired. Dispose
 * releases them in the order source, stream, file.
 */
using Microsoft.UI;
using Microsoft.UI.Composition;
using Microsoft.UI.Input;
using Microsoft.UI.Text;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Shapes;
using Microsoft.Web.WebView2.Core;
using Microsoft.Graphics.Canvas.Effects;
using Microsoft.Windows.AppLifecycle;
using Microsoft.Windows.Storage.Pickers;
using ValteVik.Contracts;
using ValteVik.Intelligence;
using ValteVik.Windows.Capture;
using ValteVik.Windows.Export;
using ValteVik.Windows.Integrations;
using ValteVik.Windows.Licensing;
using ValteVik.Windows.Project;
using ValteVik.Windows.RegionPicker;
using ValteVik.Windows.Settings;
using SkiaSharp;
using System;
using System.Buffers;
using System.Buffers.Binary;
using System.Collections.Concurrent;
using System.IO;
using global::System.Net.Mail;
using System.Net.NetworkInformation;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Runtime.ExceptionServices;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using global::Windows.Foundation;
using global::Windows.Graphics;
using global::Windows.Storage;
using global::Windows.Storage.Streams;
using Windows.ApplicationModel.DataTransfer;
using Windows.System;
using WinRT.Interop;

using MediaTrimming = global::Windows.Media.Editing;
using Path = System.IO.Path;

namespace ValteVik.Windows;

public sealed partial class MainWindow : Window
{

    /// <summary>
    /// As a record struct it compares by value, so two selections are equal only when all three
    /// flags match.
    /// </summary>
    private readonly record struct RecordingOverlaySelection(bool Subtitles, bool Pointer, bool Keystrokes);

    private sealed class EditorRecordingPlayback(
        OpenedRecordingFile original,
        IRandomAccessStream input,
        string contentType,
        global::Windows.Media.Playback.MediaPlaybackItem item) : IDisposable
    {
        internal OpenedRecordingFile Original { get; } = original;
        internal global::Windows.Media.Playback.MediaPlaybackItem Item { get; } = item;
        internal string ContentType { get; } = contentType;

        /// <summary>
        /// Each call returns a new stream over the same content, which the caller then owns and
        /// disposes. RequireCurrent runs first, so if it throws, no stream is created.
        /// </summary>
        internal IRandomAccessStream CloneInput()
        {
            Original.RequireCurrent();
            return input.CloneStream();
        }

        internal static async Task<EditorRecordingPlayback> OpenAsync(
            string path,
            ProjectFileFingerprint expected,
            CancellationToken token)
        {
            OpenedRecordingFile original =
                await OpenedRecordingFile.OpenAsync(path, expected, token);
            IRandomAccessStream? input = null;
            global::Windows.Media.Core.MediaSource? media = null;
            try
            {
                StorageFile file = await StorageFile.GetFileFromPathAsync(original.File.Path).AsTask(token);
                // AllowOnlyReaders lets other handles open the file only for reading while this
                // stream stays open.
                input = await file
                    .OpenAsync(FileAccessMode.Read, StorageOpenOptions.AllowOnlyReaders)
                    .AsTask(token);
                // Hashing a clone leaves the position of input untouched, so the media source
                // later reads it from the start.
                using (IRandomAccessStream clone = input.CloneStream())
                using (Stream verified = clone.AsStreamForRead())
                {
                    byte[] actual = await SHA256.HashDataAsync(verified, token);
                    // A length mismatch or a hash mismatch rejects the file; Convert.ToHexString
                    // yields uppercase hex and the comparison is ordinal, so the stored Sha256
                    // must also be uppercase to match.
                    if ((long)input.Size != original.Fingerprint.Version.Length ||
                        Convert.ToHexString(actual) != original.Fingerprint.Sha256)
                    {
                        throw new ProjectFileContentChangedException();
                    }
                }
                // Only a .mov extension, in any letter case, selects QuickTime. For example,
                // "clip.MOV" gives video/quicktime, while ".mkv" or no extension gives video/mp4.
                string contentType = Path.GetExtension(path)
                    .Equals(".mov", StringComparison.OrdinalIgnoreCase)
                    ? "video/quicktime"
                    : "video/mp4";
                media = global::Windows.Media.Core.MediaSource.CreateFromStream(input, contentType);
                // Cancellation and RequireCurrent are checked again after the awaits and source
                // creation, so nothing is returned if either fails late.
                token.ThrowIfCancellationRequested();
                original.RequireCurrent();
                return new EditorRecordingPlayback(
                    original,
                    input,
                    contentType,
                    CreateProjectRecordingSource(media));
            }
            catch
            {
                // Releases in reverse order of acquisition and rethrows; on success, ownership of
                // all three passes to the returned object instead.
                media?.Dispose();
                input?.Dispose();
                original.Dispose();
                throw;
            }
        }

        public void Dispose()
        {
            // The nested finally blocks make each later release run even if an earlier one throws.
            try { this.Item.Source.Dispose(); }
            finally
            {
                try { input.Dispose(); }
                finally { this.Original.Dispose(); }
            }
        }
    }

    /// <summary>
    /// Record struct equality makes two revisions equal when each component compares equal,
    /// including both MusicVersion values being null.
    /// </summary>
    private readonly record struct CutPreviewRevision(
        RecordingVideoClips Clips,
        RecordingCameraScenes Scenes,
        RecordingCameraPreview Camera,
        RecordingBackgroundAudio Music,
        RecordingMediaPlacements Placements,
        ProjectMediaVersion? MusicVersion);

    public sealed record RetentionDisplayRow(string Name, string Details);

    /// <summary>
    /// When omitted, Brand defaults to null and ShareWebPage defaults to false.
    /// </summary>
    private sealed record TutorialExportChoice(
        ProjectExportFormat Format,
        ProjectImageQuality Quality,
        Guid? StepId,
        PdfPageLayout Layout,
        GoogleDriveConnectionClient.DriveAccount DriveAccount,
        DocumentExportBrand? Brand = null,
        bool ShareWebPage = false);

    private sealed record TutorialExportConfirmation(
        OpenedProject Project,
        TutorialExportChoice Choice,
        ExportEntitlement Entitlement);

}
