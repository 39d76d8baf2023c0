/*
 * Runs one Confluence publishing job. It exports the source document to XML in the job's temp
 * directory, then hands the export result to a ConfluenceUploader bound to the configured account,
 * page and template. Both stages block on async tasks using the job cancellation token, and the
 * job state moves through Exporting, OutputDeploying and OutputDeployed. The job returns a package
 * holding the single link taken from the upload result.
 */
using SOLVARIO.Common;
using SOLVARIO.Common.Data.Template;
using SOLVARIO.Common.FileSystem;
using SOLVARIO.Common.Job;
using SOLVARIO.Outputs.Local.Xml;
using System;
using System.IO;

namespace SOLVARIO.Outputs.Remote.Confluence
{
    public class ConfluenceJob : RemoteOutputJob<ConfluenceJobProperties>
    {
        private readonly IConfluenceProviderFactory _providerFactory;

        private IConfluenceProvider _provider; 

        public ConfluenceJob(IConfluenceProviderFactory providerFactory, ConfluenceJobProperties properties) : base(properties)
        {
            _providerFactory = providerFactory;
            // The provider is resolved once per job from the account and shared with the uploader.
            _provider = _providerFactory.GetProvider(properties.Account);
        }

        protected override RemoteOutputPackage DoJob(object data)
        {
            // The export file is named after the target page title, escaped for use as a path.
            string docFilePath = Path.Combine(_outputJobTempDir, PathExtensions.EscapePath(Properties.Page.Name));

            var template = Properties.Template;

            ChangeJobState(JobState.Exporting, "Exporting...");

            // The Confluence template is converted to an XML template so the XML exporter can use
            // it. Data that is not a DocumentBase reaches the exporter as null.
            var exportResult = DoExportXml(data as SOLVARIO.Common.Data.DocumentBase, docFilePath, TemplateConverter.ToXml(template));

            ChangeJobState(JobState.OutputDeploying, "Publishing...");

            var package = DoUpload(exportResult, template);

            ChangeJobState(JobState.OutputDeployed, "Uploaded!");

            return package;
        }

        private XmlExportResult DoExportXml(SOLVARIO.Common.Data.DocumentBase doc, string outputFilePath, IXmlTemplate template)
        {

            var exporter = new XmlExporter(doc, new XmlExporterProperties(template, outputFilePath, ".xml")
            {
                ImageQuality = Properties.OutputOptions.ImageQuality,
                ImageScale = Properties.OutputOptions.ImageScale,
                HasWatermark = Properties.HasWatermark
            });

            var task = exporter.ExportAsync();
            // Waiting with the job token means a cancellation ends the wait with an
            // OperationCanceledException.
            task.Wait(_cancellationToken.Token);

            if (task.IsFaulted)
            {
                ChangeJobState(JobState.Failed, "Failed to export.");

                throw task.Exception;
            }

            return (XmlExportResult)task.Result;
        }

        private RemoteOutputPackage DoUpload(XmlExportResult exportResult, IConfluenceTemplate template)
        {
            var page = Properties.Page;

            var uploader = new ConfluenceUploader(new ConfluenceUploaderProperties(Properties.Account, _provider, page, template));

            var task = uploader.DeployAsync(exportResult.OutputDocument);

            task.Wait(_cancellationToken.Token);

            if (task.IsFaulted)
            {
                ChangeJobState(JobState.Failed, "Failed to upload.");

                throw task.Exception;
            }
            else
            {
                ChangeJobState(JobState.OutputDeployed, "Uploaded!");

                return new SingleLinkRemotePackage(task.Result.PrimaryUri);
            }
        }
    }
}
