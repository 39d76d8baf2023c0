/*
 * Options for a Word export: the template folder and the output file path, set once through the
 * constructor.
 */
namespace SOLVARIO.Outputs.Local.Word
{
    public class WordExporterOptions : ExporterOptions
    {
        public WordExporterOptions(string templatePath, string outputFilePath)
        {
            TemplatePath = templatePath;
            OutputFilePath = outputFilePath;
        }

        public string TemplatePath { get; protected set; }
        public string OutputFilePath { get; protected set; }
    }
}
