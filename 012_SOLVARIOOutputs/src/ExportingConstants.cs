/*
 * Shared file, folder and name-format strings used when writing exports.
 */
namespace SOLVARIO.Outputs
{
    public class ExportingConstants
    {
        public const string TemplateConfigFileName = "config.xml";

        public const string WordFolder = "word";
        public const string XmlFolder = "xml";
        public const string HtmlFolder = "html";
        public const string PdfFolder = "pdf";
        public const string DitaFolder = "dita";
        public const string ConfluenceFolder = "confluence";
        public const string WordPressFolder = "wordpress";
        /// <summary>
        /// With string.Format and "Report" this gives "Report_Assets".
        /// </summary>
        public const string AssetsFolderNameFormat = "{0}_Assets";
        /// <summary>
        /// Zero-pads the index to four digits: 7 and ".png" give "image0007.png".
        /// </summary>
        public const string ImageFileNameFormat = "image{0:D4}{1}";
    }
}
