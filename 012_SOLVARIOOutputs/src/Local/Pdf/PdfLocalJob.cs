/*
 * Runs a PDF export as a local job. It reports the exporting state, builds PdfExporter settings
 * from the job options, waits for the export and turns the result into a files package.
 */
using SOLVARIO.Common.Data;
using SOLVARIO.Common.Data.Template;
using SOLVARIO.Common.Job;

namespace SOLVARIO.Outputs.Local.Pdf {
    public class PdfLocalJob : LocalOutputJob<PdfJobProperties> {
        public PdfLocalJob(PdfJobProperties properties)
            : base(properties) { }

        protected override LocalOutputPackage DoJob(object data) {
            var template = Properties.Template;
            ChangeJobState(JobState.Exporting, "Exporting...");
            var exportResult = DoExport(data, template);
            return exportResult.ToFilesPackage();
        }
        private ExportResult DoExport(object data, IPdfTemplate template) {
            // The job's IncludeSlidesInToC replaces the exporter default of true, so a job that
            // never sets it exports with false.
            var properties = new PdfExporterProperties(Properties.Template, Properties.OutputPath) {
                IncludeSlidesInToC = Properties.IncludeSlidesInToC,
                ImageQuality = Properties.OutputOptions.ImageQuality,
                ImageScale = Properties.OutputOptions.ImageScale,
                HasWatermark = Properties.HasWatermark
            };
            // The cast requires data to be a DocumentBase.
            var exporter = new PdfExporter((DocumentBase)data, properties);
            var task = exporter.ExportAsync();
            task.Wait();
            if (task.IsFaulted) throw task.Exception;
            return task.Result;
        }
    }
}
