/*
 * Options for an XML export: the template folder and output file are fixed at construction, while
 * the asset naming settings can be changed later.
 */
using System.Xml.Serialization;
using SOLVARIO.Outputs.Local.Word;

namespace SOLVARIO.Outputs.Local.Xml
{
    public class XmlExporterOptions : ExporterOptions
    {
        public XmlExporterOptions(string templatePath, string outputFilePath)
        {
            TemplatePath = templatePath;
            OutputFilePath = outputFilePath;
            // Off by default; the three asset strings below stay null unless they are assigned.
            BackslashInPath = false;
        }

        public string TemplatePath { get; protected set; }
        public string OutputFilePath { get; protected set; }
        public bool BackslashInPath { get; set; }
        public string AssetsCustomPath { get; set; }
        public string AssetsFileNamePrefix { get; set; }
        public string AssetsFileNameSuffix { get; set; }
    }
}
