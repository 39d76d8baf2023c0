using System;
using System.IO;
using SOLVARIO.Common;
using SOLVARIO.Common.Data;
using SOLVARIO.Common.Data.Template;
using SOLVARIO.Common.Job;
using SOLVARIO.Outputs.Local;
using SOLVARIO.Outputs.Local.Html;
using SOLVARIO.Outputs.Local.Pdf;
using SOLVARIO.Outputs.Local.Word;
using SOLVARIO.Outputs.Local.Xml;

namespace SOLVARIO.Outputs.Remote.SharePoint
{
    /// <summary>
    /// Exports the document with the template's kind (PDF, HTML, else Word) into the job's temp
    /// folder, then uploads every written file into the destination container, sub-folders included.
    /// </summary>
    public class SharePointUploadJob : RemoteOutputJob<SharePointUploadJobConfig>
    {
        private readonly ISharePointProvider _provider;

        public SharePointUploadJob(SharePointUploadJobConfig config) : base(config)
        {
            // The provider is fixed at construction, so a job uploads only to config.Account for
            // its whole life.
            _provider = PDRuntimeContext.Current.IoC.Resolve<ISharePointProviderFactory>().GetProvider(config.Account);
        }

        protected override RemoteOutputPackage DoJob(object data)
        {
            // The exporter writes into its own "output" sub-folder so the upload loop sees only
            // exported files, not other temp content.
            var dir = Path.Combine(_outputJobTempDir, "output");
            Directory.CreateDirectory(dir);
            // GetFileName drops any folder part of OutputPath, so the main file always lands
            // directly in dir; the url match in the loop relies on that.
            var filePath = Path.Combine(dir, Path.GetFileName(Properties.OutputPath));

            ChangeJobState(JobState.Exporting, "Exporting...");
            var task = CreateExporter((DocumentBase)data, filePath).ExportAsync();
            // Blocks until the export ends; a cancelled token makes Wait throw
            // OperationCanceledException.
            task.Wait(_cancellationToken.Token);
            if (task.IsFaulted)
            {
                ChangeJobState(JobState.Failed, "Failed to export.");
                throw task.Exception;
            }

            ChangeJobState(JobState.OutputDeploying, "Publishing...");
            string url = null;
            // AllDirectories: side files the exporter writes in sub-folders are uploaded too, each
            // into a folder of the same relative name under Destination.
            foreach (var file in Directory.GetFiles(dir, "*", SearchOption.AllDirectories))
            {
                // Strips dir and its separator: for dir "T\output" and file "T\output\img\a.png"
                // this gives "img\a.png", so folder is "img"; a top-level file gives an empty
                // folder.
                var folder = Path.GetDirectoryName(file.Substring(dir.Length + 1));
                // CreateFolder runs once per file, so a folder holding several files is requested
                // several times, and a nested path like "a\b" is passed as one folder name.
                var container = string.IsNullOrEmpty(folder) ? Properties.Destination : _provider.CreateFolder(Properties.Destination, folder).Result;
                // .Result blocks, so a failed upload surfaces here as an AggregateException and
                // stops the remaining uploads.
                var fileUrl = _provider.UploadFileAsync(container, Path.GetFileName(file), File.ReadAllBytes(file), true, _cancellationToken.Token).Result;
                // Only the main file's address becomes the result; side files are uploaded but not
                // linked.
                if (file == filePath) url = fileUrl;
            }

            ChangeJobState(JobState.OutputDeployed, "Uploaded!");
            // If url is absolute it replaces the endpoint; a relative one is resolved against it.
            return new SingleLinkRemotePackage(new Uri(new Uri(Properties.Account.Endpoint), url));
        }

        /// <summary>
        /// A PDF template wins first; a Razor HTML article goes to HtmlExporter; any other HTML
        /// template is converted to XML and written with ".html"; anything else must be an
        /// IWordTemplate or the cast throws InvalidCastException.
        /// </summary>
        private DocumentExporter CreateExporter(DocumentBase doc, string filePath)
        {
            var template = Properties.Template;
            ExporterProperties props;
            DocumentExporter exporter;
            if (template is IPdfTemplate)
                exporter = new PdfExporter(doc, (PdfExporterProperties)(props = new PdfExporterProperties((IPdfTemplate)template, filePath)));
            else if (template is HtmlArticleTemplate && ((IHtmlTemplate)template).Engine == TemplateEngine.Razor)
                exporter = new HtmlExporter(doc, (HtmlExporterConfig)(props = new HtmlExporterConfig((IHtmlTemplate)template, filePath)));
            else if (template is IHtmlTemplate)
                exporter = new XmlExporter(doc, (XmlExporterProperties)(props = new XmlExporterProperties(TemplateConverter.ToXml((IHtmlTemplate)template), filePath, ".html")));
            else
                exporter = new WordExporter(doc, (WordExporterProperties)(props = new WordExporterProperties((IWordTemplate)template, filePath)));
            // props is kept from whichever branch ran so these common options are set once, after
            // the choice.
            props.ImageQuality = Properties.OutputOptions.ImageQuality;
            props.ImageScale = Properties.OutputOptions.ImageScale;
            props.HasWatermark = Properties.HasWatermark;
            return exporter;
        }
    }
}
