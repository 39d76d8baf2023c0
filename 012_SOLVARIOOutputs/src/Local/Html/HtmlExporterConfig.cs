/*
 * Settings for the HTML exporter: the template to render and the output file path, both fixed in
 * the constructor; the exporter expects an HtmlArticleTemplate.
 */
using SOLVARIO.Common.Data;
using SOLVARIO.Common.Data.Template;
using SOLVARIO.Outputs.Data;
using SOLVARIO.Outputs.Local;

namespace SOLVARIO.Outputs.Local.Html {
    public class HtmlExporterConfig : ExporterProperties {
        public HtmlExporterConfig(IHtmlTemplate template, string outputFilePath) {
            Template = template;
            OutputFilePath = outputFilePath;
        }
        public IHtmlTemplate Template { get; protected set; }
        public string OutputFilePath { get; protected set; }
    }
}
