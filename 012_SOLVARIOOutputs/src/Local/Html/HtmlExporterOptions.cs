/*
 * Options for an HTML export: the template folder and the output file path, both set through the
 * constructor.
 */
namespace SOLVARIO.Outputs.Local.Html
{
    public class HtmlExporterOptions : ExporterOptions
    {
        public HtmlExporterOptions(string templatePath, string outputFilePath)
        {
            TemplatePath = templatePath;
            OutputFilePath = outputFilePath;
        }

        public string TemplatePath { get; protected set; }
        public string OutputFilePath { get; protected set; }
    }
}
