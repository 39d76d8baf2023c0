/*
 * Publishes a document to WordPress in two steps. DoJob picks an output name and exports the
 * document to XML in the job's temp directory using the template. It then uploads that export as
 * the configured post and returns a package holding the resulting link. The job state moves from
 * ProcessStage to UploadStage to Completed, and a faulted export or upload sets Error and
 * rethrows. The export must finish first because the upload sends its OutputDocument.
 */
using System;
using System.IO;
using SOLVARIO.Common.Data;
using SOLVARIO.Common.Data.Template;
using SOLVARIO.Common.Job;
using SOLVARIO.Outputs.Job;
using SOLVARIO.Outputs.Local.Xml;
using SOLVARIO.Outputs.Remote.Wordpress.Models;

namespace SOLVARIO.Outputs.Remote.Wordpress
{
    public class WordPressJob : RemoteOutputJob<WordPressJobProperties>
    {
        private readonly IWordPressProviderFactory _providerFactory;
        /// <summary>
        /// Created once in the constructor from the account, then handed to every uploader this job
        /// builds.
        /// </summary>
        private WordPressClient _provider;

        public WordPressJob(IWordPressProviderFactory providerFactory, WordPressJobProperties properties)
            :base(properties)
        {
            _providerFactory = providerFactory;
            _provider = _providerFactory.GetProvider(properties.Account);
        }

        protected override RemoteOutputPackage DoJob(object data)
        {
            var post = Properties.Post;

            var name = post.Name;

            // Name falls back to Title, then to "NoName". For example, an empty Name with Title
            // "Intro" gives "Intro".
            if (string.IsNullOrEmpty(name))
                name = post.Title;

            if (string.IsNullOrEmpty(name))
                name = "NoName";

            // Unicode-normalizes the name before joining it to the temp directory. The ".xml"
            // extension is supplied later by the exporter properties.
            var outputFilePath = Path.Combine(_outputJobTempDir, name.Normalize ());
            var template = Properties.Template;

            ChangeJobState(JobState.ProcessStage, "Exporting...");

            // Data that is not a DocumentBase reaches the exporter as null.
            var exportResult = DoExportXml(data as DocumentBase, outputFilePath, TemplateConverter.ToXml(template));

            ChangeJobState(JobState.UploadStage, "Publishing...");

            var package = DoUpload(exportResult, template);

            ChangeJobState(JobState.Completed, "Uploaded!");

            return package;
        }

        private XmlExportResult DoExportXml(DocumentBase doc, string outputFilePath, IXmlTemplate template)
        {
            var props = new XmlExporterProperties(template, outputFilePath, ".xml")
            {
                ImageQuality = Properties.OutputOptions.ImageQuality,
                ImageScale = Properties.OutputOptions.ImageScale,
                HasWatermark = Properties.HasWatermark
            };

            var exporter = new XmlExporter(doc, props);
            var task = exporter.ExportAsync();
            // Blocks until the export ends. Cancelling the job's token ends the wait with
            // OperationCanceledException.
            task.Wait(_cancellationToken.Token);

            if (task.IsFaulted)
            {
                ChangeJobState(JobState.Error, "Failed to export.");

                throw task.Exception;
            }

            // Relies on the exporter producing an XmlExportResult; any other result type throws
            // InvalidCastException here.
            return (XmlExportResult)task.Result;
        }

        private RemoteOutputPackage DoUpload(XmlExportResult exportResult, IWordPressTemplate template)
        {
            var post = Properties.Post;

            var props = new WordPressUploaderProperties(Properties.Account, _provider, post, template);
            var uploader = new WordPressUploader(props);

            var deployTask = uploader.DeployAsync(exportResult.OutputDocument);

            deployTask.Wait(_cancellationToken.Token);

            if (deployTask.IsFaulted)
            {
                ChangeJobState(JobState.Error, "Failed to upload.");
                throw deployTask.Exception;
            }

            ChangeJobState(JobState.Completed, "Uploaded!");

            // Only the deploy result's PrimaryUri is kept for the returned package.
            return new SingleLinkRemotePackage(deployTask.Result.PrimaryUri);
        }
    }
}
