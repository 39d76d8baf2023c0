/*
 * Runs one export-and-publish job. The constructor gets an API provider for the account from the
 * runtime IoC container. DoJob exports the document to an XML file in the job's temp directory,
 * then DoUpload deploys that file through EasyDitaUploader and returns a single link to it. The
 * job state moves from Processing to Uploading to Uploaded. A faulted export or upload marks the
 * job Failed before the exception is thrown.
 */
using System;
using SOLVARIO.Common;
using SOLVARIO.Common.Data;
using SOLVARIO.Common.Data.Template;
using SOLVARIO.Common.Job;
using SOLVARIO.Outputs.Job;
using SOLVARIO.Outputs.Local.Xml;

namespace SOLVARIO.Outputs.Remote.EasyDita
{
    public class EasyDitaJob : RemoteOutputJob<EasyDitaJobProperties>
    {
        private readonly IEasyDitaAPI _provider;

        public EasyDitaJob(EasyDitaJobProperties properties) : base(properties)
        {
            // The factory is resolved at construction, so tests can register a different
            // IEasyDitaProviderFactory.
            var factory = PDRuntimeContext.Current.IoC.Resolve<IEasyDitaProviderFactory>();
            _provider = factory.GetProvider(properties.Account);
        }

        protected override RemoteOutputPackage DoJob(Object data)
        {
            var resource = Properties.Resource;
            // The exported file is named after the target repository resource.
            var exportFilePath = System.IO.Path.Combine(_outputJobTempDir, resource.Name);

            var template = Properties.Template;

            ChangeJobState(JobState.Processing, "Exporting...");
            // The template is converted to its XML form for the exporter, and the original DITA
            // template is kept for the upload.
            var exportResult = DoExportXml(data as DocumentBase, exportFilePath, TemplateConverter.ToXml(template));

            ChangeJobState(JobState.Uploading, "Publishing...");
            var package = DoUpload(exportResult, template);

            ChangeJobState(JobState.Uploaded, "Uploaded!");
            return package;
        }

        private XmlExportResult DoExportXml(DocumentBase doc, String outputFilePath, IXmlTemplate template)
        {
            var exporter = new XmlExporter(doc, new XmlExporterProperties(template, outputFilePath, ".xml")
                {
                    ImageQuality = Properties.OutputOptions.ImageQuality,
                    ImageScale = Properties.OutputOptions.ImageScale,
                    HasWatermark = Properties.HasWatermark
                });

            var task = exporter.ExportAsync();
            // Blocks until the export finishes; cancelling the job's token ends the wait with an
            // OperationCanceledException.
            task.Wait(_cancellationToken.Token);

            if (task.IsFaulted)
            {
                ChangeJobState(JobState.Failed, "Failed to export.");
                throw task.Exception;
            }

            return (XmlExportResult)task.Result;
        }

        private RemoteOutputPackage DoUpload(XmlExportResult exportResult, IDitaTemplate template)
        {
            var repoResource = Properties.Resource;
            var assetsContainer = Properties.AssetsContainer;
            // When no assets container is set, assets go to the container that holds the target
            // resource.
            if (assetsContainer == null)
                assetsContainer = repoResource.Parent;

            var uploader = new EasyDitaUploader(
                new EasyDitaUploaderProperties(Properties.Account, _provider, repoResource, assetsContainer, template));

            var task = uploader.DeployAsync(exportResult.OutputDocument);
            task.Wait(_cancellationToken.Token);

            if (task.IsFaulted)
            {
                ChangeJobState(JobState.Failed, "Failed to upload.");
                throw task.Exception;
            }

            ChangeJobState(JobState.Uploaded, "Uploaded!");
            // Only the deployment's primary URI is returned to the caller.
            return new SingleLinkRemotePackage(task.Result.PrimaryUri);
        }
    }
}
