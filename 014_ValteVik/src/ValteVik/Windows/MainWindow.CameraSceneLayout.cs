/*
 * Handles three interactions of the main window: changing or splitting a camera scene in the
 * opened recording and saving that edit, choosing a capture project folder from the settings page,
 * and asking for documentation generation preferences in a dialog. The scene and folder paths both
 * capture state before an await and compare it again afterwards. If the window has moved on in the
 * meantime, the result is dropped rather than applied to newer state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.Windows.Storage.Pickers;
using ValteVik.Contracts;
using ValteVik.Windows.Project;
using ValteVik.Windows.Services;
using ValteVik.Windows.Storage;

namespace ValteVik.Windows;

public sealed partial class MainWindow : Window
{
    /// <summary>
    /// A non-null layout replaces that scene's layout. A null layout splits the scene at the
    /// current playback position, and after a successful save the newly created scene becomes the
    /// selection.
    /// </summary>
    private async Task SetCameraLayoutAsync(Guid sceneId, RecordingCameraLayout? layout)
    {
        if (!CanChangeCameraScene() ||
            _openedProject is not { RecordingPath: not null } openedProject ||
            _videoTrimState is not { } state ||
            _playbackSession is not { } player ||
            _playbackCameraInfo is not { } cameraInfo ||
            CurrentCameraScenes() is not { } current ||
            !await RequireVideoEditingAccessAsync())
        {
            return;
        }
        // These are checked again after the access prompt, because the project, trim state,
        // playback session or camera info may have been replaced while awaiting. Any replaced
        // reference aborts the edit.
        if (!CanChangeCameraScene() || !IsCurrentRecordingExportProject(openedProject) ||
            !ReferenceEquals(state, _videoTrimState) ||
            !ReferenceEquals(_playbackSession, player) ||
            !ReferenceEquals(_playbackCameraInfo, cameraInfo))
        {
            return;
        }
        // When the camera file is no longer current, the playback camera is invalidated instead of
        // being edited.
        if (!cameraInfo.File.IsCurrent)
        {
            InvalidateChangedPlaybackCamera();
            return;
        }
        Guid nextId = sceneId;
        // The split point is the playback position mapped back to source time, in seconds.
        double seconds = SourcePositionForPlayback(player.Position).TotalSeconds;
        var updated = layout is { } value
            ? current.SetLayout(sceneId, value)
            : current.Split(sceneId, seconds, out nextId);
        // Null means the change was rejected. Only a rejected split shows a status message.
        if (updated is null)
        {
            if (layout is null)
            {
                StatusText.Text = LicenseText("VideoClipSplitInvalid");
            }
            return;
        }
        // The same instance coming back means nothing changed, so nothing is saved.
        if (ReferenceEquals(updated, current))
        {
            return;
        }
        if (!await SaveVideoEditAsync(openedProject, state with { CameraScenes = updated }, "VideoEditSaveFailed",
            authorizePublish: cameraInfo.File.RequireCurrent))
        {
            // After a failed save, if the same project is still shown, the camera is invalidated
            // when its file changed. Otherwise the original scene is reselected from the unchanged
            // collection.
            if (IsCurrentRecordingExportProject(openedProject) && ShowingProjectVideo)
            {
                if (!cameraInfo.File.IsCurrent)
                {
                    InvalidateChangedPlaybackCamera();
                }
                else if (current.Find(sceneId) is { } scene)
                {
                    SelectCameraScene(scene, false);
                }
            }
            return;
        }
        // nextId stays sceneId for a layout change and becomes the new scene's id for a split. The
        // second argument is true only for layout changes.
        SelectCameraScene(
            updated.Items.First(item => item.Id == nextId),
            layout.HasValue);
        SynchronizePlaybackCamera();
        UpdateVideoTimeline();
        EnsureCutPreview();
    }

    /// <summary>
    /// _choosingCaptureFolder stops a second picker from opening while one is active. The button
    /// stays disabled for the same span and is re-enabled in finally, unless the window has closed.
    /// </summary>
    private async Task OpenSettingsStorageEvent(object sender, RoutedEventArgs e)
    {
        if (!CanEditCaptureFolder || _choosingCaptureFolder)
        {
            return;
        }
        _choosingCaptureFolder = true;
        ((Control)ChooseSettingsStorageButton).IsEnabled = false;
        SettingsStorageFeedback.Visibility = Visibility.Collapsed;
        try
        {
            FolderPicker picker = new(AppWindow.Id)
            {
                SuggestedStartLocation = PickerLocationId.DocumentsLibrary,
            };
            PickFolderResult? selected = await picker.PickSingleFolderAsync();
            if (selected is null || !CanEditCaptureFolder)
            {
                return;
            }
            CaptureProjectLocation? previous = _preferences.ProjectLocation;
            CaptureProjectLocation? choosingLocation = _captureLocationDraft;
            string standard = WindowsVideoRecorder.DefaultStorageRoot;
            IReadOnlyList<string> other = OtherProjectFolders();
            string path = selected.Path;
            // Validation runs through Task.Run, off the UI thread, using the path and folder lists
            // captured beforehand.
            CaptureProjectLocation location = await Task.Run(
                () => CaptureProjectLocation.Validate(path, standard, other));
            // The location is applied only if the draft and the saved location still match the
            // values captured before the awaits, so a change made meanwhile takes precedence.
            if (CanEditCaptureFolder && choosingLocation == _captureLocationDraft &&
                previous == _preferences.ProjectLocation)
            {
                SetCaptureLocationDraft(location);
                SettingsDraftEdited();
            }
        }
        catch (Exception exception) when (exception is IOException or
            UnauthorizedAccessException or System.Runtime.InteropServices.COMException or
            ArgumentException)
        {
            // Picker or validation failures of the listed exception types become settings feedback
            // instead of propagating.
            ShowCaptureFolderFeedback("SettingsStorageChooseLocationFailed");
        }
        finally
        {
            _choosingCaptureFolder = false;
            if (!_windowClosed)
            {
                ((Control)ChooseSettingsStorageButton).IsEnabled = true;
            }
        }
    }

    /// <summary>
    /// Returns null unless the primary button closes the dialog. Otherwise the result is built from
    /// the final state of the controls.
    /// </summary>
    private async Task<IntelligencePreferences?> PromptDocumentationPreferencesAsync(IntelligencePreferences initial, XamlRoot root)
    {
        StackPanel panel = new() { Spacing = 9 };
        panel.Children.Add(new TextBlock { Text = LicenseText("DocumentAIOptionsSubtitle"), TextWrapping = TextWrapping.Wrap });
        ComboBox audience = AddIntelligenceChoice(panel, "Audience", Enum.GetNames<DocumentAudience>(), (int)initial.Audience);
        DocumentDetailLevel detail = initial.DetailLevel;
        panel.Children.Add(new TextBlock { Text = LicenseText("DocumentAIOptionsDetail") });
        Grid detailChoices = new() { ColumnSpacing = 4 };
        foreach (DocumentDetailLevel level in Enum.GetValues<DocumentDetailLevel>())
        {
            ToggleButton choice = new()
            {
                Content = LicenseText("DocumentAIDetail" + level),
                IsChecked = detail == level,
                HorizontalAlignment = HorizontalAlignment.Stretch
            };
            // The detail toggles behave as a single-choice group: a click stores its level in the
            // captured detail variable and unchecks every other toggle. That variable is read
            // after the dialog closes.
            choice.Click += (_, _) =>
            {
                detail = level;
                for (int index = 0; index < detailChoices.Children.Count; index++)
                {
                    ((ToggleButton)detailChoices.Children[index]).IsChecked = detailChoices.Children[index] == choice;
                }
            };
            // The column index is the column count before adding, so the toggles fill columns 0,
            // 1, 2 and onward in enum order.
            Grid.SetColumn(choice, detailChoices.ColumnDefinitions.Count);
            detailChoices.ColumnDefinitions.Add(new ColumnDefinition());
            detailChoices.Children.Add(choice);
        }
        panel.Children.Add(detailChoices);
        panel.Children.Add(new TextBlock { Text = LicenseText("DocumentAIOptionsDetailHelp"), TextWrapping = TextWrapping.Wrap, FontSize = 12 });
        ComboBox tone = AddIntelligenceChoice(panel, "Tone", Enum.GetNames<DocumentTone>(), (int)initial.Tone);
        string[] tags = ["source", "zh-Hans", "en", "ja"];
        // The display keys line up with tags by index. An unknown OutputLanguage makes IndexOf
        // return -1, which is clamped to 0 and selects "source".
        ComboBox language = AddIntelligenceChoice(panel, "Language", ["Source", "ZhHans", "En", "Ja"], Math.Max(0, Array.IndexOf(tags, initial.OutputLanguage)));

        ContentDialogResult result = await new ContentDialog
        {
            XamlRoot = root,
            Title = LicenseText("DocumentAIOptionsTitle"),
            PrimaryButtonText = LicenseText("DocumentAIGenerate"),
            CloseButtonText = LicenseText("LicenseCancel"),
            DefaultButton = ContentDialogButton.Primary,
            RequestedTheme = ElementTheme.Dark,
            Content = new ScrollViewer { MaxHeight = 460, Content = panel }
        }.ShowAsync();
        // Audience and tone cast SelectedIndex back to the enum, mirroring how each initial index
        // was taken from the enum value. The language index picks its tag from the same array.
        return result != ContentDialogResult.Primary ? null : new IntelligencePreferences
        {
            Audience = (DocumentAudience)audience.SelectedIndex,
            DetailLevel = detail,
            Tone = (DocumentTone)tone.SelectedIndex,
            OutputLanguage = tags[language.SelectedIndex]
        };
    }
}
