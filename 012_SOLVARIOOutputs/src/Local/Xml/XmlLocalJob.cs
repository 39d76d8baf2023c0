/*
 * Runs an XML export of the job's document and returns the written files as a package. It copies
 * the scale, quality and watermark options into the exporter settings, reports the publishing
 * state, and then blocks on the export task under the job's cancellation token.
 */
using SOLVARIO.Common.Data;
using SOLVARIO.Common.Job;
using SOLVARIO.Common.Data.Template;

namespace SOLVARIO.Outputs.Local.Xml
{
    public class XmlLocalJob : LocalOutputJob<XmlJobProperties>
    {
        public XmlLocalJob(XmlJobProperties properties)
            : base(properties)
        {
        }

        protected override LocalOutputPackage DoJob(object data)
        {
            // ImageScale is assigned through the property setter, so a value outside 0 to 1 throws
            // here before any export starts.
            var exporter = new XmlExporter((DocumentBase)data, new XmlExporterProperties(Properties.Template, Properties.OutputPath, ".xml")
                {
                    ImageScale = Properties.OutputOptions.ImageScale, ImageQuality = Properties.OutputOptions.ImageQuality, HasWatermark = ((OutputJobProperties)Properties).HasWatermark
                });
            ChangeJobState(JobState.Publishing, "Exporting to xml");
            var exporterTask = exporter.ExportAsync();
            // Cancelling the job's token ends this wait with an exception; a failed export is
            // rethrown below.
            exporterTask.Wait(_cancellationToken.Token);
            if (exporterTask.IsFaulted)
                throw exporterTask.Exception;

            return exporterTask.Result.ToFilesPackage();
        }
    }

    /// <summary>
    /// Adds the XML template to the primary file name that the base options hold.
    /// </summary>
    public class XmlJobProperties : Job.LocalJobOptions
    {
        public XmlJobProperties(IXmlTemplate template, string primaryFileName)
            : base(primaryFileName)
        {
            Template = template;
        }

        public IXmlTemplate Template { get; private set; }
    }
}
