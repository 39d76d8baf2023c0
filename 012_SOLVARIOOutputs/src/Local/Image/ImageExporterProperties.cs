/*
 * Settings for the image exporter: the folder that receives the images and the prefix placed
 * before each generated image file name.
 */
namespace SOLVARIO.Outputs.Local.Image {
    public class ImageExporterProperties : ExporterProperties {
        public ImageExporterProperties(string outputPath, string imageNamePrefix) {
            OutputPath = outputPath;
            ImageNamePrefix = imageNamePrefix;
        }

        public string OutputPath { get; protected set; }
        public string ImageNamePrefix { get; protected set; }
    }
}
