/*
 * Options for exporting images: an output location and a prefix for image names, both set only
 * through the constructor or a subclass.
 */
using System.Xml.Serialization;
using SOLVARIO.Outputs.Local.Word;

namespace SOLVARIO.Outputs.Local.Image
{
    public class ImageExporterOptions : ExporterOptions
    {
        public ImageExporterOptions(string outputPath, string imageNamePrefix)
        {
            OutputPath = outputPath;
            ImageNamePrefix = imageNamePrefix;
        }

        public string OutputPath { get; protected set; }
        public string ImageNamePrefix { get; protected set; }
    }
}
