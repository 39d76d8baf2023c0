/*
 * Holds small state objects for MainWindow's asynchronous work. Each one bundles the values a
 * background task or callback needs, such as a source path, project, cancellation token or the
 * window itself, and exposes a method that forwards them to an exporter, a store or the window. A
 * recording export attempt runs its export delegate on the thread pool, then reveals the published
 * file in Explorer through the window. A screenshot insertion reports through CanContinue whether
 * the window still shows the same project.
 */
using System.Runtime.InteropServices;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text.Json;
using Windows.Storage;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using ValteVik.Windows.Capture;
using ValteVik.Windows.Project;
using ValteVik.Windows.Export;
using ValteVik.Windows.Integrations;
using ValteVik.Windows.Settings;
using ValteVik.Windows.Licensing;
using ValteVik.Windows.RegionPicker;
using ValteVik.Windows.Services;
using ValteVik.Windows.Storage;
using ValteVik.Windows.Update;
using Windows.Graphics.Capture;
using Windows.Foundation;
using Windows.UI;
using WinRT.Interop;

namespace ValteVik.Windows;

public sealed partial class MainWindow : Window
{
    private sealed class OriginalCaptionExport
    {
        public string source;
        public double duration;

        internal async Task ExportAsync(RecordingExportTarget attempt, CancellationToken token)
        {
            // A false result from the save is raised as RecordingExportSourceChangedException, so
            // the caller sees a failed save as an exception instead of a returned flag.
            if (!await OriginalCaptionExporter.SaveAsync(source, attempt.Path, duration, token, attempt))
            {
                throw new RecordingExportSourceChangedException();
            }
        }
    }

    private sealed class RecordingExportReveal
    {
        public Func<RecordingExportTarget, CancellationToken, Task> export;
        public MainWindow window;

        internal async Task<bool> RevealAsync(RecordingExportedFile file, CancellationToken token)
        {
            // A null file yields false without touching the file system.
            if (file == null)
            {
                return false;
            }
            // The verified stream stays open while the storage file is resolved and revealed, and
            // is disposed only after the reveal returns.
            await using (FileStream verified = await file.OpenVerifiedAsync(token))
            {
                StorageFile storageFile = await StorageFile.GetFileFromPathAsync(file.Path).AsTask(token);
                return await window.RevealFileInExplorerAsync(storageFile, token);
            }
        }
    }

    private sealed class RecordingExportAttempt
    {
        public RecordingExportTarget attempt;
        public RecordingExportReveal reveal;

        internal Task RunAsync(CancellationToken token)
        {
            // Task.Run keeps the export off the calling thread. The token passed to Task.Run only
            // stops a task that has not started yet; the delegate also receives it so it can
            // cancel while running.
            return Task.Run(() => reveal.export(attempt, token), token);
        }

        internal Task<bool> RevealAsync(CancellationToken token)
        {
            // PublishedFile is read when this is called, not when the attempt was built; if it is
            // null, the reveal returns false.
            return reveal.RevealAsync(attempt.PublishedFile, token);
        }
    }

    private sealed class QueuedProjectPath
    {
        public QueuedProjectFile next;

        internal Task<string> GetPathAsync()
        {
            // The path is already known, so it is wrapped in a completed task to fit an
            // asynchronous signature.
            return Task.FromResult(next.Path);
        }
    }

    private sealed class ProjectExportContext
    {
        public OpenedProject project;
        public CancellationToken token;

        internal ProjectPackageExporter.RecoveryReview ReviewRecovery()
        {
            return ProjectPackageExporter.ReviewRecovery(project);
        }
    }

    private sealed class ProjectPackagePreparation
    {
        public ProjectPackageExporter exporter;
        public ProjectPackageExporter.RecoveryReview review;
        public OpenedRecordingFile recording;
        public RecordingTrimState edits;
        public BrowserNarrationSource narration;
        public ProjectExportContext context;

        internal Task<ProjectPackageExporter.PreparedPackage> PrepareAsync()
        {
            // The recovery review computed earlier and the context's token go to the exporter
            // together with the editor state.
            return exporter.PrepareFromEditorAsync(context.project, recording, edits, narration, context.token, review);
        }
    }

    private sealed class ProjectScreenshotInsertion
    {
        public MainWindow window;
        public Guid? insertion;
        public CancellationToken token;
        public OpenedProject project;
        public ScreenshotSelection capture;
        public string title;
        public DateTimeOffset capturedAt;

        internal bool CanContinue()
        {
            // All conditions must hold. The manifest CreatedAt comparison rejects a current
            // project that resolves but differs from the captured one.
            return !window._windowClosed
                && !window._applicationExitInProgress
                && !window.ShowingProjectVideo
                && window.TryGetCurrentProject(project, out OpenedProject current)
                && current.Manifest.CreatedAt == project.Manifest.CreatedAt;
        }

        internal Task<SavedProjectStepEdit> InsertAsync()
        {
            // The scrolling-access callback is passed only for scrolling captures; other captures
            // get null.
            return ProjectManifestStore.InsertProjectScreenshotAsync(
                project,
                insertion,
                capture.Png,
                capture.Region,
                title,
                capturedAt,
                capture.IsScrolling,
                token,
                capture.IsScrolling ? new Action(window.RequireScrollingScreenshotAccess) : null);
        }
    }
}
