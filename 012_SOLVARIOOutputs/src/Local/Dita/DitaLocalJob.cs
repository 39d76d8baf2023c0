/*
 * Local job that exports a document to XML files using the DITA template converted to XML. Image
 * scale, quality and watermark come from the job properties. It reports the exporting state,
 * blocks until the export finishes, and returns the produced files as a package.
 */
using System;
using SOLVARIO.Common;
using SOLVARIO.Common.Data;
using SOLVARIO.Common.Data.Template;
using SOLVARIO.Common.Job;
using SOLVARIO.Outputs.Job;
using SOLVARIO.Outputs.Local.Xml;

namespace SOLVARIO.Outputs.Local.Dita
{
    public class DitaLocalJob : LocalOutputJob<DitaJobProperties>
    {
        public DitaLocalJob(DitaJobProperties properties)
            : base(properties)
        {
        }

        protected override LocalOutputPackage DoJob(object data)
        {
            // The cast requires data to be a DocumentBase and throws otherwise.
            var exporter = new XmlExporter((DocumentBase)data, new XmlExporterProperties(TemplateConverter.ToXml(Properties.Template), Properties.OutputPath, ".xml")
            {
                ImageScale = Properties.OutputOptions.ImageScale,
                ImageQuality = Properties.OutputOptions.ImageQuality,
                HasWatermark = Properties.HasWatermark
            });

            ChangeJobState(JobState.Exporting, "Exporting to xml");

            var task = exporter.ExportAsync();
            // Waiting observes the job's cancellation token, so a cancel throws
            // OperationCanceledException rather than waiting for the export to finish.
            task.Wait(_cancellationToken.Token);
            if (task.IsFaulted)
            {
                throw task.Exception;
            }

            return task.Result.ToFilesPackage();
        }
    }
}
