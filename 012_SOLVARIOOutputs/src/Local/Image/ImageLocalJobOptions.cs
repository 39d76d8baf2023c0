/*
 * Job options for an image export of one document, holding the document, the output location and
 * the image name prefix exactly as given.
 */
using SOLVARIO.Core.Models;
using SOLVARIO.Outputs.Job;

namespace SOLVARIO.Outputs.Local.Image
{
    public class ImageLocalJobOptions : LocalJobOptions
    {
        public ImageLocalJobOptions(Document document, string outputPath, string imageNamePrefix)
        {
            Document = document;
            OutputPath = outputPath;
            ImageNamePrefix = imageNamePrefix;
        }

        public Document Document { get; protected set; }
        public string OutputPath { get; protected set; }
        public string ImageNamePrefix { get; protected set; }
    }
}
