/*
 * Job options for an image export: the output path, passed to the base options, plus the prefix
 * for generated image file names.
 */
using SOLVARIO.Common.Job;
using SOLVARIO.Outputs.Job;

namespace SOLVARIO.Outputs.Local.Image {
    public class ImageJobProperties : LocalJobOptions {
        public ImageJobProperties(string outputPath, string imageNamePrefix)
            : base(outputPath) {
            ImageNamePrefix = imageNamePrefix;
        }
        public string ImageNamePrefix { get; protected set; }
    }
}
