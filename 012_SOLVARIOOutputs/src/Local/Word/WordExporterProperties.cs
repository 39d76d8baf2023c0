/*
 * Carries the Word template and output file path that WordExporter reads; the constructor sets
 * both, and only this class or subclasses can change them.
 */
using SOLVARIO.Common.Data;
using SOLVARIO.Common.Data.Template;

namespace SOLVARIO.Outputs.Local.Word
{
    public class WordExporterProperties : ExporterProperties
    {
        public WordExporterProperties(IWordTemplate template, string outputFilePath)
        {
            this.Template = template;
            this.OutputFilePath = outputFilePath;
        }

        public IWordTemplate Template { get; protected set; }

        public string OutputFilePath { get; protected set; }
    }
}
