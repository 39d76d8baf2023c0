using SOLVARIO.Common;
using SOLVARIO.Common.Data;
using SOLVARIO.Common.Data.Template;
using SOLVARIO.Outputs.Data;

namespace SOLVARIO.Outputs.Local.Xml
{
    /// <summary>
    /// Represents <see cref="XmlExporter"/> exporter settings.
    /// </summary>
    public class XmlExporterProperties : ExporterProperties
    {
        /// <summary>
        /// Gets template to export to
        /// </summary>
        public IXmlTemplate Template { get; protected set; }

        /// <summary>
        /// Gets a path to a file where result of exporting will be saved
        /// </summary>
        public string OutputFileName { get; protected set; }

        /// <summary>
        /// Gets an output extension. 
        /// Default value is <code>.xml</code>
        /// </summary>
        public string OutputExtension { get; protected set; }

        /// <summary>
        /// The extension is used for chapter and article file names in manual exports; the main
        /// file keeps the name given in outputFileName.
        /// </summary>
        public XmlExporterProperties(IXmlTemplate template, string outputFileName, string outputExtension = ".xml")
        {
            this.Template = template;
            this.OutputFileName = outputFileName;
            this.OutputExtension = outputExtension;
        }
    }
}
