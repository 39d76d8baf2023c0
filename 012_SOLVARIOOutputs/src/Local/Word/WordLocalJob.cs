/*
 * Runs a Word export as a local output job. DoJob treats its input as a DocumentBase and builds a
 * WordExporter from the template, output path, image options and watermark flag. It then marks the
 * job as storing, blocks until the export finishes and returns the result as a files package.
 */
using SOLVARIO.Common.Data;
using SOLVARIO.Common.Job;
using SOLVARIO.Outputs.Local.Word;
using System;

namespace SOLVARIO.Outputs.Local.Word
{
    public class WordLocalJob: LocalOutputJob<WordJobProperties>
    {
        public WordLocalJob(WordJobProperties properties):
            base(properties)
        {}

        /// <summary>
        /// Input that is not a DocumentBase fails the cast with InvalidCastException.
        /// </summary>
        protected override LocalOutputPackage DoJob(object data)
        {
            var exporter = new WordExporter(
                (DocumentBase)data, 
                new WordExporterProperties(Properties.Template, Properties.OutputFilePath)
                    {
                        ImageQuality = Properties.OutputOptions.ImageQuality,
                        ImageScale = Properties.OutputOptions.ImageScale,
                        HasWatermark = Properties.HasWatermark,
                    });

            ChangeJobState(JobState.Storing, "Exporting to word");
            var task = exporter.ExportAsync();
            task.Wait();
            if (task.IsFaulted)
            {
                throw task.Exception;
            }

            return task.Result.ToFilesPackage();
        }
    }
}
