/*
 * Holds private immutable records describing video timeline interactions (moving a clip between
 * track rows, dragging a trim handle, playing a trim range, zooming the timeline, seeking native
 * playback), plus a file-browse step for importing a project package that returns the chosen path
 * or null.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Dispatching;
using Microsoft.Windows.AppLifecycle;
using Microsoft.Windows.Storage.Pickers;
using DataPackage = Windows.ApplicationModel.DataTransfer.DataPackage;
using DataPackageOperation = Windows.ApplicationModel.DataTransfer.DataPackageOperation;
using Clipboard = Windows.ApplicationModel.DataTransfer.Clipboard;
using ClipboardCacheOptions = Windows.ApplicationModel.DataTransfer.ClipboardContentOptions;
using ClipboardHistoryItemsResultStatus = Windows.ApplicationModel.DataTransfer.ClipboardHistoryItemsResultStatus;
using IClipboardHistoryItem = Windows.ApplicationModel.DataTransfer.ClipboardHistoryItem;
using StandardDataFormats = Windows.ApplicationModel.DataTransfer.StandardDataFormats;
using Microsoft.UI.Windowing;
using Microsoft.UI.Text;
using Microsoft.UI;
using System.Net.Http;
using System.Net.Http.Headers;
using ValteVik.Contracts;
using ValteVik.Windows.Capture;
using ValteVik.Windows.Export;
using ValteVik.Windows.Licensing;
using ValteVik.Windows.Integrations;
using ValteVik.Windows.Project;
using ValteVik.Windows.RegionPicker;
using ValteVik.Windows.Settings;
using ValteVik.Windows.Update;
using ValteVik.Windows.VideoCompositing;
using SkiaSharp;
using UiColor = Windows.UI.Color;
using UiPoint = Windows.Foundation.Point;
using UiSize = Windows.Foundation.Size;
using UiRect = Windows.Foundation.Rect;
using UiImageSource = Microsoft.UI.Xaml.Media.ImageSource;
using System.Runtime.InteropServices.WindowsRuntime;
using PdfDocument = Windows.Data.Pdf.PdfDocument;
using PdfPageRenderOptions = Windows.Data.Pdf.PdfPageRenderOptions;
using VideoOrientation = Windows.Storage.FileProperties.VideoOrientation;
using UiPointerPointProperties = Microsoft.UI.Input.PointerPointProperties;
using UiCoreVirtualKeyStates = Windows.UI.Core.CoreVirtualKeyStates;
using UiVirtualKey = Windows.System.VirtualKey;
using UiVirtualKeyModifiers = Windows.System.VirtualKeyModifiers;
using UiMicaBackdrop = Microsoft.UI.Xaml.Media.MicaBackdrop;
using MediaPlaybackSession = Windows.Media.Playback.MediaPlaybackSession;

namespace ValteVik.Windows;

public sealed partial class MainWindow
{
    /// <summary>
    /// A clip move can be created from just the clip, pointer origin, drop rows and destination,
    /// with Engaged false and Offset 0 by default. Because records are immutable, a later state
    /// change needs a new instance, for example via a with expression.
    /// </summary>
    private sealed record VideoTrackMove(
        RecordingVideoClip Clip,
        UiPoint Origin,
        VideoTrackRows DropRows,
        int Destination,
        bool Engaged = false,
        double Offset = 0d);

    /// <summary>
    /// Start tells which trim edge is dragged, and Draft carries the trim values being edited.
    /// </summary>
    private sealed record VideoTrimDrag(
        uint PointerId,
        bool Start,
        double Origin,
        double Offset,
        RecordingTrim Draft);

    /// <summary>
    /// Pairs a playback session with the Start and End times that bound trim playback.
    /// </summary>
    private sealed record VideoTrimPlayback(
        MediaPlaybackSession Session,
        TimeSpan Start,
        TimeSpan End);

    /// <summary>
    /// Groups the viewport, offset, navigation value and time map that make up one timeline zoom.
    /// </summary>
    private sealed record VideoTimelineZoomRequest(
        VideoTimelineViewport Viewport,
        double Offset,
        long Navigation,
        RecordingVideoTimeMap Playback);

    /// <summary>
    /// Keeps the seek request alongside the resolved Target time for the given session.
    /// </summary>
    private sealed record VideoNativeSeek(
        MediaPlaybackSession Session,
        RecordingPlaybackSeek Request,
        TimeSpan Target);

    /// <summary>Browses for one existing package from the platform project-import action.</summary>
    internal async Task<string?> BrowseProjectPackagePathAsync()
    {
        // The picker belongs to this window through AppWindow.Id. It opens in the Documents
        // library and lists only files ending in .valtevik, .actioncapture or .json, with the
        // commit button text taken from the localized text lookup.
        FileOpenPicker picker = new(AppWindow.Id)
        {
            CommitButtonText = LicenseText("ProjectPackageImportAction"),
            SuggestedStartLocation = PickerLocationId.DocumentsLibrary,
            FileTypeFilter = { ".valtevik", ".actioncapture", ".json" }
        };
        PickFileResult? picked = await picker.PickSingleFileAsync();
        // If no file comes back, the null-conditional access returns null instead of a path.
        return picked?.Path;
    }
}
