using System.IO;
using System.Runtime.ExceptionServices;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using SkiaSharp;
using ValteVik.Windows.Export;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.Storage.Streams;
using Windows.System;
using WinRT.Interop;
using ValteVik.Windows.Project;

namespace ValteVik.Windows;

public sealed partial class MainWindow
{
    async Task<RecordingExportTarget?> PickRecordingExportTargetAsync(OpenedProject project,
        RecordingExportSource source, string extension, bool original)
    {
        // Re-shows the picker after an unusable destination until a file is chosen, the user
        // cancels, or the project or window changes.
        while (IsCurrentRecordingExportProject(project))
        {
            var picker = new FileSavePicker
            {
                SuggestedStartLocation = PickerLocationId.VideosLibrary,
                SuggestedFileName = RecordingExportPlanner.NameWithAvailableSuffix(
                    source.ReadManifestSnapshot().Name,
                    value => File.Exists(Path.Combine(project.FullDirectory,
                        Path.ChangeExtension(value, extension)))),
            };
            // extension carries its leading dot, so ".mp4" yields the choice label "MP4".
            picker.FileTypeChoices.Add(extension.Substring(1).ToUpperInvariant(), [extension]);
            InitializeWithWindow.Initialize(picker, _windowHandle);
            StorageFile? file;
            if (_projectMediaAccess == null)
            {
                file = await picker.PickSaveFileAsync();
            }
            else
            {
                // Activation rebinding is paused while the picker is open and resumed even if the
                // picker throws.
                _projectMediaAccess.SuppressActivationRebind();
                try
                {
                    file = await picker.PickSaveFileAsync();
                }
                finally
                {
                    _projectMediaAccess.ResumeActivationRebind();
                }
            }
            if (file == null)
                return null;
            // Access is checked again after the picker's await, before anything is written.
            RequireRecordingExportAccess(original);
            var target = await RecordingExportDestination.TransactionalTargetAsync(
                Path.GetDirectoryName(_openedProject?.FullDirectory) ??
                throw new IOException(LicenseText("ProjectSaveFailed")),
                Path.GetDirectoryName(project.RecordingPath) ??
                throw new IOException(LicenseText("ProjectSaveFailed")),
                project.RecordingPath,
                Path.Combine(project.FullDirectory, RecordingExportPlan.CaptionFile),
                file.Path, extension, _lifetimeCancellation.Token);
            // A null target means the destination cannot be used. The user is told, and the loop
            // shows the picker again.
            if (target != null)
                return target;
            await new ContentDialog
            {
                XamlRoot = RootLayout.XamlRoot,
                Title = LicenseText("RecordingExportDestinationUnavailableTitle"),
                CloseButtonText = LicenseText("Close"),
                Content = LicenseText("RecordingExportDestinationUnavailableDetail"),
            }.ShowAsync();
        }
        return null;
    }
}
