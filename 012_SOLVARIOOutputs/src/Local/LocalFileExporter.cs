/*
 * Base for background exporters that turn a document into local files; SetupExport must run before
 * the work starts, since subclasses read the document and output folder it stores, and
 * ReadConfigFile loads a template's XML settings.
 */
using System.IO;
using System.Xml.Serialization;
using SOLVARIO.Core.Models;
using SOLVARIO.Core.Threading;

namespace SOLVARIO.Outputs.Local
{
    public abstract class LocalFileExporter : AsyncRunner
    {
        protected Document _exportedDocument;
        protected string _outputPath;

        public LocalFilesPackage ResultFilesPackage { get; protected set; }

        public void SetupExport(Document exportedDocument, string path)
        {
            _exportedDocument = exportedDocument;
            _outputPath = path;
        }

        protected T ReadConfigFile<T>(string templatePath) where T : TemplateConfig
        {
            // The settings file is always config.xml at the template folder's top level, and
            // File.OpenRead throws if it is absent.
            var configPath = Path.Combine(templatePath, "config.xml");
            using (var configFile = File.OpenRead(configPath))
            {
                var serializer = new XmlSerializer(typeof (T));
                return (T) serializer.Deserialize(configFile);
            }
        }
    }
}
