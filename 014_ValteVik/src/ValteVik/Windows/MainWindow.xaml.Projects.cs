/*
 * Small state classes carry an export from choice to saved file. ExportFormatScope pairs a format
 * with a token, and ExportDestinationCapture turns a path into a TutorialExportDestination with
 * them. ExportEntitlementCheck keeps the choice, the entitlement and the snapshot.
 * ExportDestinationWork saves the snapshot to the target and then reveals the file through the
 * owning window.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ValteVik.Windows.Export;

namespace ValteVik.Windows;

public sealed partial class MainWindow
{
    private sealed class ExportFormatScope
    {
        public ProjectExportFormat format;
        public CancellationToken token;
    }

    private sealed class ExportDestinationCapture
    {
        public string path;
        public ExportFormatScope scope;

        internal TutorialExportDestination CaptureDestination() =>
            TutorialExportDestination.Capture(path, scope.format, scope.token);
    }

    private sealed class ExportEntitlementCheck
    {
        public TutorialExportChoice choice;
        public ExportEntitlement entitlement;
        public TutorialExportSnapshot snapshot;
        public MainWindow owner;

        /// <summary>
        /// The new access must allow the chosen format. If the entitlement held at choice time
        /// allowed branding, the new access must allow it too; otherwise only the format is
        /// checked.
        /// </summary>
        internal bool Allows(ExportEntitlement access) =>
            ExportEntitlementPolicy.Allows(access, choice.Format) &&
            (!ExportEntitlementPolicy.AllowsBranding(entitlement) ||
             ExportEntitlementPolicy.AllowsBranding(access));
    }

    private sealed class ExportDestinationWork
    {
        public TutorialExportDestination target;
        public ExportEntitlementCheck export;

        /// <summary>
        /// Task.Run moves the save off the calling thread. If the token is already cancelled, the
        /// save never starts.
        /// </summary>
        internal Task SaveAsync(CancellationToken token) =>
            Task.Run(() => export.snapshot.SaveAsync(target, token), token);

        internal async Task<bool> RevealAsync(CancellationToken token)
        {
            // The verified document stays open until the reveal finishes, and await using disposes
            // it afterwards.
            await using var document = await target.OpenVerifiedDocumentAsync(token);
            var file = await global::Windows.Storage.StorageFile
                .GetFileFromPathAsync(target.Path)
                .AsTask(token);
            return await export.owner.RevealFileInExplorerAsync(file, token);
        }
    }
}
