/*
 * Runs an image export as a local job. It builds exporter settings from the job's output path,
 * prefix, output options and watermark flag, runs ImageExporter on the given document and turns
 * the result into a files package.
 */
using SOLVARIO.Common.Data;
using SOLVARIO.Common.Job;

namespace SOLVARIO.Outputs.Local.Image {
    public class ImageLocalJob : LocalOutputJob<ImageJobProperties> {
        public ImageLocalJob(ImageJobProperties properties)
            : base(properties) { }

        protected override LocalOutputPackage DoJob(object data) {
            var properties = new ImageExporterProperties(Properties.OutputPath, Properties.ImageNamePrefix) {
                ImageQuality = Properties.OutputOptions.ImageQuality,
                ImageScale = Properties.OutputOptions.ImageScale,
                HasWatermark = Properties.HasWatermark
            };
            // The cast requires data to be a DocumentBase, and the job blocks until the export
            // task finishes.
            var exporter = new ImageExporter((DocumentBase)data, properties);
            var task = exporter.ExportAsync();
            task.Wait();
            if (task.IsFaulted) throw task.Exception;
            return task.Result.ToFilesPackage();
        }
    }
}
