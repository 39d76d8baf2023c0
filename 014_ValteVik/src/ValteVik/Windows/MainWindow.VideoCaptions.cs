using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using ValteVik.Windows.Project;
using System;
using System.Linq;
using System.Threading.Tasks;
using Windows.System;

namespace ValteVik.Windows;

public sealed partial class MainWindow
{
    /// <summary>
    /// Caption authoring is blocked while a save, a draft dialog, a caption drag or a playback
    /// transition is in progress. It also needs an opened project with a recording path and no
    /// caption job queued for that path.
    /// </summary>
    private bool CanAuthorCaptions
    {
        get
        {
            if (_savingVideoEdit || _manualCaptionDraftOpen || _videoCaptionDrag is not null || VideoPlaybackTransitionPending)
            {
                return false;
            }
            var project = _openedProject?.RecordingPath;
            return project is not null && !_captionJobs.ContainsKey(project);
        }
    }

    private async void AddVideoCaption_Click(object sender, RoutedEventArgs args) => await OpenManualCaptionDraftAsync(RecordingCaptionDraftMode.Single);

    private async void PasteVideoCaptionScript_Click(object sender, RoutedEventArgs args) => await OpenManualCaptionDraftAsync(RecordingCaptionDraftMode.Multiple);

    private RecordingCaptionEntry? SelectedCaption => (VideoManualCaptionList.SelectedItem as ListViewItem)?.Tag as RecordingCaptionEntry?;

    private void InitializeVideoCaptionInspector()
    {
        SetAccessibleLabel(VideoInspectorCaptionsButton, "VideoInspectorCaptions");
        ToolTipService.SetPlacement(VideoInspectorCaptionsButton, Microsoft.UI.Xaml.Controls.Primitives.PlacementMode.Right);
        VideoCaptionsInspectorTitle.Text = LicenseText("VideoInspectorCaptions");
        SetAccessibleLabel(VideoManualCaptionList, "VideoInspectorCaptions");
        SetAccessibleLabel(VideoManualCaptionText, "VideoManualCaptionText");
        VideoSaveManualCaptionButton.Content = LicenseText("VideoManualCaptionSave");
        VideoUnlockManualCaptionButton.Content = LicenseText("VideoInspectorUnlock");
        VideoAddCaptionButton.Content = LicenseText("VideoAddCaption");
        VideoPasteCaptionScriptButton.Content = LicenseText("VideoPasteCaptionScript");
        // Ctrl+Enter is scoped to the caption text box. When saving is unavailable the key is left
        // unhandled.
        var save = new KeyboardAccelerator { Key = VirtualKey.Enter, Modifiers = VirtualKeyModifiers.Control, ScopeOwner = VideoManualCaptionText };
        save.Invoked += async (_, args) =>
        {
            if (VideoSaveManualCaptionButton.IsEnabled && _videoInspector == VideoInspector.Captions)
            {
                args.Handled = true;
                await SaveSelectedCaptionTextAsync();
            }
        };
        VideoManualCaptionText.KeyboardAccelerators.Add(save);
    }
}
