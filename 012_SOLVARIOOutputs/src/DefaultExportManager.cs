/*
 * Finds export templates on disk and exposes them as one array per format. ReloadAsync runs on a
 * background task and calls the Word, XML, HTML and PDF sync methods in turn. Each sync method
 * scans one subfolder of the templates root, where every child folder is one template described by
 * its config.xml. ReadConfigFile deserializes that file into the format's config class, and the
 * sync method turns it into a TemplateInfo, skipping folders that fail. The XML sync also fills
 * the DITA and Confluence arrays, because those templates live under the xml subfolder and are
 * told apart by their declared type.
 */
using System.Linq;
using SOLVARIO.Common.Logging;
using SOLVARIO.Core;
using SOLVARIO.Common;
using SOLVARIO.Outputs.Local.Html;
using SOLVARIO.Outputs.Local.Pdf;
using SOLVARIO.Outputs.Local.Word;
using SOLVARIO.Outputs.Local.Xml;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace SOLVARIO.Outputs
{
    public class DefaultExportManager : IExportManager
    {
        /// <summary>
        /// These arrays stay null until the first reload assigns them, and each sync replaces its
        /// array as a whole rather than editing it.
        /// </summary>
        public TemplateInfo[] XmlTemplates { get; protected set; }
        public TemplateInfo[] HtmlTemplates { get; protected set; }
        public TemplateInfo[] WordTemplates { get; protected set; }
        public TemplateInfo[] PdfTemplates { get; protected set; }
        /// <summary>
        /// Filled only by SyncXml; unlike the four arrays above, subclasses cannot assign these
        /// two.
        /// </summary>
        public TemplateInfo[] DitaTemplates { get; private set; }
        public TemplateInfo[] ConfluenceTemplates { get; private set; }

        /// <summary>
        /// The returned task finishes after all four syncs have run; an error in one is logged and
        /// does not stop the others or fault the task.
        /// </summary>
        public Task ReloadAsync()
        {
            return Task.Factory.StartNew(() =>
            {
                // Read once so that all four syncs scan the same root.
                var templatesFolder = PDEnvironment.TemplatesFolderPath;

                try
                {
                    SyncWord(templatesFolder);
                }
                catch (Exception ex)
                {
                    SystemLog.Instance.Warn("Could not sync word export templates.");
                    SystemLog.Instance.Error(ex);
                }

                try
                {
                    SyncXml(templatesFolder);
                }
                catch (Exception ex)
                {
                    SystemLog.Instance.Warn("Could not sync xml export templates.");
                    SystemLog.Instance.Error(ex);
                }

                try
                {
                    SyncHtml(templatesFolder);
                }
                catch (Exception ex)
                {
                    SystemLog.Instance.Warn("Could not sync html export templates.");
                    SystemLog.Instance.Error(ex);
                }

                try
                {
                    SyncPdf(templatesFolder);
                }
                catch (Exception ex)
                {
                    SystemLog.Instance.Warn("Could not sync pdf export templates.");
                    SystemLog.Instance.Error(ex);
                }
            });
        }

        protected void SyncXml(string templatesFolder)
        {
            var xmlTemplatesFolder = Path.Combine(templatesFolder, "xml");
            var templates = new List<TemplateInfo>();

            if (Directory.Exists(xmlTemplatesFolder))
            {
                // Each immediate subfolder is one candidate template. A missing or malformed
                // config.xml, a missing article element or attribute, or an unknown type throws
                // inside this try, so only that folder is logged and skipped.
                foreach (var templateFolder in Directory.GetDirectories(xmlTemplatesFolder))
                {
                    try
                    {
                        var path = templateFolder;
                        var config = ReadConfigFile<XmlTemplateConfig>(path);

                        // Keeps only the last path segment of the configured name, so
                        // "docs/Manual" becomes "Manual".
                        var name = Path.GetFileName(config.Name);
                        // The preview is the template folder, then the article path, then the
                        // preview file, e.g. folder T with path "article" and preview "p.png"
                        // gives T/article/p.png.
                        var articlePreviewPath = Path.Combine(path, config.Article.Path, config.Article.Preview);

                        // The type text is matched case-insensitively against TemplateType names,
                        // so "dita" becomes Dita; an unknown name throws and the template is
                        // skipped.
                        templates.Add(new TemplateInfo(name, (TemplateType)Enum.Parse(typeof(TemplateType), config.Type, true), path, articlePreviewPath));
                    }
                    catch (Exception ex)
                    {
                        SystemLog.Instance.Warn("Could not load xml export template.");
                        SystemLog.Instance.Error(ex);
                    }
                }
            }

            // Split by the parsed type; entries of any other type are loaded but land in none of
            // the three arrays, and a missing xml folder leaves all three empty rather than null.
            XmlTemplates = templates.Where(t => t.Type == TemplateType.Xml).ToArray();
            DitaTemplates = templates.Where(t => t.Type == TemplateType.Dita).ToArray();
            ConfluenceTemplates = templates.Where(t => t.Type == TemplateType.Confluence).ToArray();
        }

        /// <summary>
        /// Same scan as SyncXml over the html subfolder; every loaded template is typed Html
        /// whatever its config says.
        /// </summary>
        protected void SyncHtml(string templatesFolder)
        {
            var xmlTemplatesFolder = Path.Combine(templatesFolder, "html");
            var templates = new List<TemplateInfo>();

            if (Directory.Exists(xmlTemplatesFolder))
            {
                foreach (var templateFolder in Directory.GetDirectories(xmlTemplatesFolder))
                {
                    try
                    {
                        var path = templateFolder;
                        var config = ReadConfigFile<HtmlTemplateConfig>(path);

                        var name = Path.GetFileName(config.Name);
                        var articlePreviewPath = Path.Combine(path, config.Article.Path, config.Article.Preview);

                        templates.Add(new TemplateInfo(name, TemplateType.Html, path, articlePreviewPath));
                    }
                    catch (Exception ex)
                    {
                        SystemLog.Instance.Warn("Could not load html export template.");
                        SystemLog.Instance.Error(ex);
                    }
                }
            }

            HtmlTemplates = templates.ToArray();
        }

        /// <summary>
        /// Same scan over the pdf subfolder, with every template typed Pdf.
        /// </summary>
        protected void SyncPdf(string templatesFolder)
        {
            var pdfTemplatesFolder = Path.Combine(templatesFolder, "pdf");
            var templates = new List<TemplateInfo>();

            if (Directory.Exists(pdfTemplatesFolder))
            {
                foreach (var templateFolder in Directory.GetDirectories(pdfTemplatesFolder))
                {
                    try
                    {
                        var path = templateFolder;
                        var config = ReadConfigFile<PdfTemplateConfig>(path);

                        var name = Path.GetFileName(config.Name);
                        var articlePreviewPath = Path.Combine(path, config.Article.Path, config.Article.Preview);

                        templates.Add(new TemplateInfo(name, TemplateType.Pdf, path, articlePreviewPath));
                    }
                    catch (Exception ex)
                    {
                        SystemLog.Instance.Warn("Could not load pdf export template.");
                        SystemLog.Instance.Error(ex);
                    }
                }
            }

            PdfTemplates = templates.ToArray();
        }

        /// <summary>
        /// Same scan over the word subfolder, with every template typed Word.
        /// </summary>
        protected void SyncWord(string templatesFolder)
        {
            var wordTemplatesFolder = Path.Combine(templatesFolder, "word");
            var templates = new List<TemplateInfo>();

            if (Directory.Exists(wordTemplatesFolder))
            {
                foreach (var templateFolder in Directory.GetDirectories(wordTemplatesFolder))
                {
                    try
                    {
                        var path = templateFolder;
                        var config = ReadConfigFile<WordTemplateConfig>(path);

                        var name = Path.GetFileName(config.Name);
                        // Word configs have no article path, so the preview is resolved directly
                        // inside the template folder, e.g. T/preview.png.
                        var articlePreviewPath = Path.Combine(path, config.Article.Preview);

                        templates.Add(new TemplateInfo(name, TemplateType.Word, path, articlePreviewPath));
                    }
                    catch (Exception ex)
                    {
                        SystemLog.Instance.Warn("Could not load word export template.");
                        SystemLog.Instance.Error(ex);
                    }
                }
            }

            WordTemplates = templates.ToArray();
        }

        /// <summary>
        /// Deserializes config.xml from the template folder as T. A missing file, or XML whose root
        /// does not match T, throws to the calling sync method, which skips that template. The
        /// using block closes the file even when deserialization fails.
        /// </summary>
        protected T ReadConfigFile<T>(string templatePath) where T : TemplateConfig
        {
            var configFilePath = Path.Combine(templatePath, "config.xml");
            T config;

            using (var fs = File.OpenRead(configFilePath))
            {
                var ser = new XmlSerializer(typeof(T));
                config = (T)ser.Deserialize(fs);
            }
            return config;
        }
    }
}
