/*
 * Finds output templates on disk and turns them into ITemplate objects. GetAllTemplatesAsync scans
 * the built-in templates directory and, when it is set, the user templates directory. Under each
 * directory it visits seven fixed format subfolders, and treats every subdirectory of those as one
 * template whose config.xml ReadConfigFile deserializes. ToTemplate then dispatches on the
 * deserialized model: a version 2 model yields one template or throws, and a version 3 model
 * yields zero, one or two templates (an article template and a manual template). Failures are
 * logged and skipped per format folder and per template directory, so one broken template does not
 * hide the others.
 */
#region

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;
using SOLVARIO.Common;
using SOLVARIO.Common.Data.Template;
using SOLVARIO.Common.FileSystem.Data;
using Se7enRedLines;

#endregion

namespace SOLVARIO.Outputs
{
    public static class TemplateReader
    {
        /// <summary>
        /// Runs the whole scan, including disk access and XML parsing, inside a task. The resulting
        /// array lists built-in templates first, followed by user templates. Nothing is
        /// de-duplicated, so a template that exists in both directories appears twice.
        /// </summary>
        public static Task<ITemplate[]> GetAllTemplatesAsync()
        {
            return Task.Factory.StartNew(() =>
            {
                var templatesLst = GetAllTemplates(PDEnvironment.TemplatesDir).ToList();
                // The user directory is optional; when it is null, only built-in templates are
                // returned.
                if (PDEnvironment.UserTemplatesDir != null)
                    templatesLst.AddRange(GetAllTemplates(PDEnvironment.UserTemplatesDir));

                return templatesLst.ToArray();
            });
        }

        /// <summary>
        /// Collects templates from the format subfolders of one base folder, in the order of the
        /// array below. A missing subfolder contributes nothing, because SyncTemplates checks that
        /// it exists.
        /// </summary>
        private static ITemplate[] GetAllTemplates(string templatesFolder)
        {
            var templates = new List<ITemplate>();
            // Only these subfolder names are scanned, so a template in any other subfolder of the
            // base folder is never found. The folder name does not decide the template type;
            // ReadConfigFile and ToTemplate derive the type from the contents of the config file.
            var containers = new[] {"word", "xml", "html", "dita", "pdf", "confluence", "wordpress"};
            foreach (var container in containers)
            {
                // SyncTemplates already catches errors per template. This catch handles failures
                // that escape it, such as an exception while listing the subfolder's directories,
                // and the remaining formats are still scanned.
                try
                {
                    templates.AddRange(SyncTemplates(Path.Combine(templatesFolder, container)));
                }
                catch (Exception ex)
                {
                    PDLog.Error(ex, "Could not sync {0} templates.".With(container));
                }
            }

            return templates.ToArray();
        }

        /// <summary>
        /// Deserializes templatePath/config.xml into a file template model. The same stream is read
        /// twice: first to peek at the root element name, then to deserialize with the type that
        /// name selects. FileName and RootDir are set after deserialization because they come from
        /// the location on disk, not from the XML. A missing file, malformed XML or a failed cast
        /// throws to the caller.
        /// </summary>
        private static T ReadConfigFile<T>(string templatePath) where T : FileTemplateBase
        {
            T fileTemplate;
            var fileName = Path.Combine(templatePath, "config.xml");
            using (var stream = File.OpenRead(fileName))
            {
                // This is the type used when the root element is not one of the four names below.
                // With T = FileTemplateBase, as SyncTemplates calls it, the serializer is then
                // built for the base type itself.
                var type = typeof (T);
                using (var reader = XmlReader.Create(stream))
                {
                    // MoveToContent skips the declaration, comments and whitespace, so reader.Name
                    // is the root element name; for example, a root of htmltemplate selects
                    // FileV2HtmlTemplate.
                    reader.MoveToContent();
                    switch (reader.Name)
                    {
                        case "xmltemplate":
                            type = typeof (FileV2XmlTemplate);
                            break;
                        case "htmltemplate":
                            type = typeof (FileV2HtmlTemplate);
                            break;
                        case "pdftemplate":
                            type = typeof (FileV2PdfTemplate);
                            break;
                        case "wordtemplate":
                            type = typeof (FileV2WordTemplate);
                            break;
                    }
                }

                // The peek reader has buffered part of the stream, so the stream must be rewound
                // before the second reader starts. Disposing the first reader leaves the stream
                // open, because XmlReader.Create defaults CloseInput to false.
                stream.Seek(0, SeekOrigin.Begin);

                var xmlSerializer = new XmlSerializer(type);
                // DTDs are rejected and no external resources are resolved. A config.xml with a
                // DOCTYPE throws an XmlException, which SyncTemplates logs before skipping that
                // template.
                var settings = new XmlReaderSettings {DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null};
                // The cast to T throws InvalidCastException if the deserialized object is not a T.
                using (var xmlReader = XmlReader.Create(stream, settings))
                    fileTemplate = (T) xmlSerializer.Deserialize(xmlReader);
                // Records the full path of config.xml and its folder; ToTemplate resolves every
                // relative path in the config against RootDir.
                fileTemplate.FileName = fileName;
                fileTemplate.RootDir = templatePath;
            }

            return fileTemplate;
        }

        /// <summary>
        /// Version 2 is checked first and wrapped in a one-element array. A version 3 model returns
        /// whatever ToTemplate(FileV3Template) produces, which may be empty. Any other subtype
        /// throws NotSupportedException, which SyncTemplates logs.
        /// </summary>
        private static ITemplate[] ToTemplate(FileTemplateBase fileTemplate)
        {
            var v2Template = fileTemplate as FileV2Template;
            if (v2Template != null)
                return new ITemplate[] {ToTemplate(v2Template)};

            var v3Template = fileTemplate as FileV3Template;
            if (v3Template != null)
                return ToTemplate(v3Template);

            throw new NotSupportedException("Unsupported file template version: " + fileTemplate.GetType());
        }

        /// <summary>
        /// Builds the single runtime template for a version 2 config. XML, HTML and PDF paths are
        /// resolved against RootDir plus Article.Path, while Word paths go directly under RootDir.
        /// Unknown engine names and absent required elements surface as exceptions, which
        /// SyncTemplates catches.
        /// </summary>
        public static ITemplate ToTemplate(FileV2Template template)
        {
            var rootDir = template.RootDir;
            var name = template.Name;
            TemplateEngine templateEngine;
            Enum.TryParse(template.Engine, true, out templateEngine);
            // Only the major number comes from the file; for example, Version 2 becomes 2.0.
            var version = new Version(template.Version, 0);

            var xmlTemplate = template as FileV2XmlTemplate;
            if (xmlTemplate != null)
            {
                // Template and preview files sit in the Article.Path subfolder of the template
                // directory. For example, Path "src" and Template "main" give RootDir/src/main.
                var templatePath = Path.Combine(rootDir, xmlTemplate.Article.Path, xmlTemplate.Article.Template);
                var previewPath = Path.Combine(rootDir, xmlTemplate.Article.Path, xmlTemplate.Article.Preview);
                // Enum.Parse ignores case but throws ArgumentException for a name that is not a
                // TemplateEngine member. An XML template with such an Engine value is therefore
                // not loaded.
                templateEngine = (TemplateEngine) Enum.Parse(typeof (TemplateEngine), xmlTemplate.Engine, true);
                // The same XML config class serves both XML and DITA outputs, and Type decides
                // which one is built. Any other Type falls through to the checks below and, unless
                // another branch matches, ends at the final NotSupportedException.
                if (template.Type == FileV2TemplateType.Xml)
                    return new XmlArticleTemplate(name, templateEngine, version, templatePath, null, previewPath)
                    {
                        OriginalFilePath = xmlTemplate.FileName,
                        RootDir = Path.Combine(rootDir, xmlTemplate.Article.Path)
                    };

                if (template.Type == FileV2TemplateType.Dita)
                    return new DitaArticleTemplate(name, templateEngine, version, templatePath, null, previewPath)
                    {
                        OriginalFilePath = xmlTemplate.FileName,
                        RootDir = Path.Combine(rootDir, xmlTemplate.Article.Path)
                    };
            }

            var htmlTemplate = template as FileV2HtmlTemplate;
            if (htmlTemplate != null)
            {
                var templatePath = Path.Combine(rootDir, htmlTemplate.Article.Path, htmlTemplate.Article.Template);
                var previewPath = Path.Combine(rootDir, htmlTemplate.Article.Path, htmlTemplate.Article.Preview);
                // Uses the same strict engine parse as the XML branch.
                templateEngine = (TemplateEngine) Enum.Parse(typeof (TemplateEngine), htmlTemplate.Engine, true);
                return new HtmlArticleTemplate(name, templateEngine, version, templatePath, null, previewPath)
                {
                    OriginalFilePath = htmlTemplate.FileName,
                    RootDir = Path.Combine(rootDir, htmlTemplate.Article.Path)
                };
            }

            var pdfTemplate = template as FileV2PdfTemplate;
            if (pdfTemplate != null)
            {
                var templatePath = Path.Combine(rootDir, pdfTemplate.Article.Path, pdfTemplate.Article.Template);
                // Cover and table of contents pages are optional and stay null when absent.
                // Preview is combined without a null check, so a null Preview makes Path.Combine
                // throw ArgumentNullException.
                string coverPath = null;
                if (pdfTemplate.Article.Cover != null)
                    coverPath = Path.Combine(rootDir, pdfTemplate.Article.Path, pdfTemplate.Article.Cover);

                string tocPath = null;
                if (pdfTemplate.Article.ToC != null)
                    tocPath = Path.Combine(rootDir, pdfTemplate.Article.Path, pdfTemplate.Article.ToC);

                var previewPath = Path.Combine(rootDir, pdfTemplate.Article.Path, pdfTemplate.Article.Preview);
                // PDF templates take no engine. The constructor takes previewPath before
                // templatePath, the reverse of the other template types.
                return new PdfArticleTemplate(name, new Version(pdfTemplate.Version, 0),
                    previewPath, templatePath, null, coverPath, tocPath)
                {
                    OriginalFilePath = pdfTemplate.FileName,
                    RootDir = Path.Combine(rootDir, pdfTemplate.Article.Path)
                };
            }

            var wordTemplate = template as FileV2WordTemplate;
            if (wordTemplate != null)
            {
                // Word paths are relative to RootDir itself, with no Article.Path subfolder, and
                // the result's RootDir is the template directory.
                var templatePath = Path.Combine(rootDir, wordTemplate.Article.Template);
                var previewPath = Path.Combine(rootDir, wordTemplate.Article.Preview);
                // If Article.Image is null, this dereference throws NullReferenceException and the
                // template is skipped by SyncTemplates.
                var imageNode = new WordTemplateImageNode(wordTemplate.Article.Image.MaxWidth,
                    wordTemplate.Article.Image.MaxHeight);
                return new WordArticleTemplate(name, new Version(wordTemplate.Version, 0),
                    templatePath, imageNode, previewPath)
                {
                    OriginalFilePath = wordTemplate.FileName,
                    RootDir = rootDir
                };
            }

            // Reached for any V2 subtype not handled above, or for an XML config whose Type is
            // neither Xml nor Dita.
            throw new NotSupportedException("Unsupported file template version: " + template.GetType());
        }

        /// <summary>
        /// Builds runtime templates for a version 3 config. Each format may define an article
        /// template, a manual template, both or neither, so the result has zero to two entries,
        /// with the article first. All relative paths, including each asset, are joined to RootDir,
        /// and optional entries such as Preview and Assets become null when absent.
        /// </summary>
        public static ITemplate[] ToTemplate(FileV3Template template)
        {
            var dir = template.RootDir;
            var name = template.Name;
            // The version is fixed at 3.0 here rather than read from the file.
            var version = new Version(3, 0);
            var templates = new List<ITemplate>();

            var xmlTemplate = template as FileV3XmlTemplate;
            if (xmlTemplate != null)
            {
                // The article and manual sections are independent; a missing Article only skips
                // the article template.
                if (xmlTemplate.Article != null)
                {
                    var previewPath = xmlTemplate.Article.Preview != null
                        ? Path.Combine(dir, xmlTemplate.Article.Preview)
                        : null;
                    var templatePath = Path.Combine(dir, xmlTemplate.Article.TemplateFilePath);
                    // Assets stay null, not an empty array, when the config lists none. Each
                    // listed asset is mapped to a full path; for example, "css/site.css" becomes
                    // RootDir/css/site.css.
                    string[] assets = null;
                    if (xmlTemplate.Article.Assets != null)
                        assets =
                            xmlTemplate.Article.Assets.Select(a => Path.Combine(dir, a)).ToArray();

                    templates.Add(new XmlArticleTemplate(name, version, templatePath, assets, previewPath)
                    {
                        OriginalFilePath = xmlTemplate.FileName,
                        RootDir = dir
                    });
                }

                // A manual template is built only when the manual section names its own
                // ManualTemplate file. A Manual section without one produces nothing, even if it
                // defines article or chapter templates.
                if (xmlTemplate.Manual != null && xmlTemplate.Manual.ManualTemplate != null)
                {
                    // The per-article and per-chapter templates inside a manual are optional and
                    // are passed as null when not configured.
                    XmlManualTemplateArticleNode articleNode = null;
                    if (xmlTemplate.Manual.ArticleTemplate != null)
                    {
                        var path = Path.Combine(dir, xmlTemplate.Manual.ArticleTemplate.TemplateFilePath);
                        string[] assets = null;
                        if (xmlTemplate.Manual.ArticleTemplate.Assets != null)
                            assets =
                                xmlTemplate.Manual.ArticleTemplate.Assets.Select(a => Path.Combine(dir, a))
                                    .ToArray();

                        articleNode = new XmlManualTemplateArticleNode(path, assets);
                    }

                    XmlManualTemplateChapterNode chapterNode = null;
                    // Only the file path is taken from the chapter entry; the chapter node's
                    // assets argument is null.
                    if (xmlTemplate.Manual.ChapterTemplate != null)
                        chapterNode =
                            new XmlManualTemplateChapterNode(
                                Path.Combine(dir, xmlTemplate.Manual.ChapterTemplate.TemplateFilePath), null);

                    var previewPath = xmlTemplate.Manual.Preview != null
                        ? Path.Combine(dir, xmlTemplate.Manual.Preview)
                        : null;
                    var templatePath = Path.Combine(dir, xmlTemplate.Manual.ManualTemplate.TemplateFilePath);
                    string[] assetPaths = null;
                    if (xmlTemplate.Manual.ManualTemplate.Assets != null)
                        assetPaths = xmlTemplate.Manual.ManualTemplate.Assets.Select(a => Path.Combine(dir, a))
                            .ToArray();

                    var manualNode = new XmlManualTemplateManualNode(templatePath, assetPaths);
                    templates.Add(new XmlManualTemplate(name, version, articleNode, chapterNode, manualNode,
                        previewPath)
                    {
                        OriginalFilePath = xmlTemplate.FileName,
                        RootDir = dir
                    });
                }

                // This return is reached even when both sections are absent, so such a config
                // yields an empty array without any error.
                return templates.ToArray();
            }

            var htmlTemplate = template as FileV3HtmlTemplate;
            if (htmlTemplate != null)
            {
                // Follows the same article/manual structure as the XML branch, producing the HTML
                // template types.
                if (htmlTemplate.Article != null)
                {
                    var previewPath = htmlTemplate.Article.Preview != null
                        ? Path.Combine(dir, htmlTemplate.Article.Preview)
                        : null;
                    var templatePath = Path.Combine(dir, htmlTemplate.Article.TemplateFilePath);
                    string[] assets = null;
                    if (htmlTemplate.Article.Assets != null)
                        assets =
                            htmlTemplate.Article.Assets.Select(a => Path.Combine(dir, a)).ToArray();

                    templates.Add(new HtmlArticleTemplate(name, version, templatePath, assets, previewPath)
                    {
                        OriginalFilePath = htmlTemplate.FileName,
                        RootDir = dir
                    });
                }

                if (htmlTemplate.Manual != null && htmlTemplate.Manual.ManualTemplate != null)
                {
                    HtmlManualTemplateArticleNode articleNode = null;
                    if (htmlTemplate.Manual.ArticleTemplate != null)
                    {
                        var path = Path.Combine(dir, htmlTemplate.Manual.ArticleTemplate.TemplateFilePath);
                        string[] assets = null;
                        if (htmlTemplate.Manual.ArticleTemplate.Assets != null)
                            assets =
                                htmlTemplate.Manual.ArticleTemplate.Assets.Select(a => Path.Combine(dir, a))
                                    .ToArray();

                        articleNode = new HtmlManualTemplateArticleNode(path, assets);
                    }

                    HtmLManualTemplateChapterNode chapterNode = null;
                    if (htmlTemplate.Manual.ChapterTemplate != null)
                        chapterNode =
                            new HtmLManualTemplateChapterNode(
                                Path.Combine(dir, htmlTemplate.Manual.ChapterTemplate.TemplateFilePath), null);

                    var previewPath = htmlTemplate.Manual.Preview != null
                        ? Path.Combine(dir, htmlTemplate.Manual.Preview)
                        : null;
                    var templatePath = Path.Combine(dir, htmlTemplate.Manual.ManualTemplate.TemplateFilePath);
                    string[] assetPaths = null;
                    if (htmlTemplate.Manual.ManualTemplate.Assets != null)
                        assetPaths = htmlTemplate.Manual.ManualTemplate.Assets.Select(a => Path.Combine(dir, a))
                            .ToArray();

                    var manualNode = new HtmlManualTemplateManualNode(templatePath, assetPaths);
                    templates.Add(new HtmlManualTemplate(name, version, articleNode, chapterNode, manualNode,
                        previewPath)
                    {
                        OriginalFilePath = htmlTemplate.FileName,
                        RootDir = dir
                    });
                }


                return templates.ToArray();
            }

            var confluenceTemplate = template as FileV3ConfluenceTemplate;
            if (confluenceTemplate != null)
            {
                // Follows the same article/manual structure as the XML branch, producing the
                // Confluence template types.
                if (confluenceTemplate.Article != null)
                {
                    var previewPath = confluenceTemplate.Article.Preview != null
                        ? Path.Combine(dir, confluenceTemplate.Article.Preview)
                        : null;
                    var templatePath = Path.Combine(dir, confluenceTemplate.Article.TemplateFilePath);
                    string[] assets = null;
                    if (confluenceTemplate.Article.Assets != null)
                        assets =
                            confluenceTemplate.Article.Assets.Select(a => Path.Combine(dir, a))
                                .ToArray();

                    templates.Add(new ConfluenceArticleTemplate(name, version, templatePath, assets, previewPath)
                    {
                        OriginalFilePath = confluenceTemplate.FileName,
                        RootDir = dir
                    });
                }

                if (confluenceTemplate.Manual != null && confluenceTemplate.Manual.ManualTemplate != null)
                {
                    ConfluenceManualTemplateArticleNode articleNode = null;
                    if (confluenceTemplate.Manual.ArticleTemplate != null)
                    {
                        var path = Path.Combine(dir, confluenceTemplate.Manual.ArticleTemplate.TemplateFilePath);
                        string[] assets = null;
                        if (confluenceTemplate.Manual.ArticleTemplate.Assets != null)
                            assets =
                                confluenceTemplate.Manual.ArticleTemplate.Assets.Select(a => Path.Combine(dir, a))
                                    .ToArray();

                        articleNode = new ConfluenceManualTemplateArticleNode(path, assets);
                    }

                    ConfluenceManualTemplateChapterNode chapterNode = null;
                    if (confluenceTemplate.Manual.ChapterTemplate != null)
                    {
                        // The Confluence chapter entry exposes its file as TemlateFilePath, and
                        // the chapter node again receives null assets.
                        var path = Path.Combine(dir, confluenceTemplate.Manual.ChapterTemplate.TemlateFilePath);
                        string[] assetPath = null;
                        chapterNode = new ConfluenceManualTemplateChapterNode(path
                            , assetPath);
                    }

                    var previewPath = confluenceTemplate.Manual.Preview != null
                        ? Path.Combine(dir, confluenceTemplate.Manual.Preview)
                        : null;
                    var templatePath = Path.Combine(dir, confluenceTemplate.Manual.ManualTemplate.TemplateFilePath);
                    string[] assetPaths = null;
                    if (confluenceTemplate.Manual.ManualTemplate.Assets != null)
                        assetPaths =
                            confluenceTemplate.Manual.ManualTemplate.Assets.Select(a => Path.Combine(dir, a))
                                .ToArray();

                    var manualNode = new ConfluenceManualTemplateManualNode(templatePath, assetPaths);
                    templates.Add(new ConfluenceManualTemplate(name, version, articleNode, chapterNode, manualNode,
                        previewPath)
                    {
                        OriginalFilePath = confluenceTemplate.FileName,
                        RootDir = dir
                    });
                }


                return templates.ToArray();
            }

            var ditaTemplate = template as FileV3DitaTemplate;
            if (ditaTemplate != null)
            {
                // Follows the same structure again for DITA; chapter node assets are null here as
                // well.
                if (ditaTemplate.Article != null)
                {
                    var previewPath = ditaTemplate.Article.Preview != null
                        ? Path.Combine(dir, ditaTemplate.Article.Preview)
                        : null;
                    var templatePath = Path.Combine(dir, ditaTemplate.Article.TemplateFilePath);
                    string[] assets = null;
                    if (ditaTemplate.Article.Assets != null)
                        assets =
                            ditaTemplate.Article.Assets.Select(a => Path.Combine(dir, a)).ToArray();

                    templates.Add(new DitaArticleTemplate(name, version, templatePath, assets, previewPath)
                    {
                        OriginalFilePath = ditaTemplate.FileName,
                        RootDir = dir
                    });
                }

                if (ditaTemplate.Manual != null && ditaTemplate.Manual.ManualTemplate != null)
                {
                    DitaManualTemplateArticleNode articleNode = null;
                    if (ditaTemplate.Manual.ArticleTemplate != null)
                    {
                        var path = Path.Combine(dir, ditaTemplate.Manual.ArticleTemplate.TemplateFilePath);
                        string[] assets = null;
                        if (ditaTemplate.Manual.ArticleTemplate.Assets != null)
                            assets =
                                ditaTemplate.Manual.ArticleTemplate.Assets.Select(a => Path.Combine(dir, a))
                                    .ToArray();

                        articleNode = new DitaManualTemplateArticleNode(path, assets);
                    }

                    DitaManualTemplateChapterNode chapterNode = null;
                    if (ditaTemplate.Manual.ChapterTemplate != null)
                    {
                        var path = Path.Combine(dir, ditaTemplate.Manual.ChapterTemplate.TemplateFilePath);
                        string[] assetsPaths = null;
                        chapterNode = new DitaManualTemplateChapterNode(path, assetsPaths);
                    }


                    var previewPath = ditaTemplate.Manual.Preview != null
                        ? Path.Combine(dir, ditaTemplate.Manual.Preview)
                        : null;
                    var templatePath = Path.Combine(dir, ditaTemplate.Manual.ManualTemplate.TemplateFilePath);
                    string[] assetPaths = null;
                    if (ditaTemplate.Manual.ManualTemplate.Assets != null)
                        assetPaths = ditaTemplate.Manual.ManualTemplate.Assets.Select(a => Path.Combine(dir, a))
                            .ToArray();

                    var manualNode = new DitaManualTemplateManualNode(templatePath, assetPaths);
                    templates.Add(new DitaManualTemplate(name, version, articleNode, chapterNode, manualNode,
                        previewPath)
                    {
                        OriginalFilePath = ditaTemplate.FileName,
                        RootDir = dir
                    });
                }


                return templates.ToArray();
            }

            var pdfTemplate = template as FileV3PdfTemplate;
            if (pdfTemplate != null)
            {
                // The cover and table of contents for a PDF article are optional and default to
                // null.
                if (pdfTemplate.Article != null)
                {
                    var previewPath = pdfTemplate.Article.Preview != null
                        ? Path.Combine(dir, pdfTemplate.Article.Preview)
                        : null;
                    var templatePath = Path.Combine(dir, pdfTemplate.Article.TemplateFilePath);
                    var coverPath = pdfTemplate.Article.Cover != null
                        ? Path.Combine(dir, pdfTemplate.Article.Cover)
                        : null;
                    var tocPath = pdfTemplate.Article.ToC != null ? Path.Combine(dir, pdfTemplate.Article.ToC) : null;
                    string[] assets = null;
                    if (pdfTemplate.Article.Assets != null)
                        assets = pdfTemplate.Article.Assets.Select(a => Path.Combine(dir, a)).ToArray();

                    templates.Add(new PdfArticleTemplate(name, version, previewPath, templatePath, assets, coverPath,
                        tocPath)
                    {
                        OriginalFilePath = pdfTemplate.FileName,
                        RootDir = dir
                    });
                }

                // PDF manuals differ from the other formats. The Manual section itself carries the
                // template file, cover, table of contents and assets, with no nested article,
                // chapter or ManualTemplate entries, so only a non-null Manual is required.
                if (pdfTemplate.Manual != null)
                {
                    var previewPath = pdfTemplate.Manual.Preview != null
                        ? Path.Combine(dir, pdfTemplate.Manual.Preview)
                        : null;
                    var templatePath = Path.Combine(dir, pdfTemplate.Manual.TemplateFilePath);
                    var coverPath = pdfTemplate.Manual.Cover != null
                        ? Path.Combine(dir, pdfTemplate.Manual.Cover)
                        : null;
                    var tocPath = pdfTemplate.Manual.ToC != null ? Path.Combine(dir, pdfTemplate.Manual.ToC) : null;
                    string[] assets = null;
                    if (pdfTemplate.Manual.Assets != null)
                        assets = pdfTemplate.Manual.Assets.Select(a => Path.Combine(dir, a)).ToArray();

                    templates.Add(new PdfManualTemplate(name, version, previewPath, templatePath, assets, coverPath,
                        tocPath)
                    {
                        OriginalFilePath = pdfTemplate.FileName,
                        RootDir = dir
                    });
                }

                return templates.ToArray();
            }

            var wordTemplate = template as FileV3WordTemplate;
            if (wordTemplate != null)
            {
                // Both Word sections use Template rather than TemplateFilePath and have no asset
                // list.
                var article = wordTemplate.Article;
                if (article != null)
                {
                    var templatePath = Path.Combine(dir, article.Template);
                    var previewPath = article.Preview != null ? Path.Combine(dir, article.Preview) : null;
                    // If the Image element is missing here or in the manual section, the
                    // dereference throws. The whole config is then skipped by SyncTemplates,
                    // including any section that had already succeeded.
                    var imageNode = new WordTemplateImageNode(article.Image.MaxWidth, article.Image.MaxHeight);

                    templates.Add(new WordArticleTemplate(name, new Version(3, 0), templatePath, imageNode,
                        previewPath)
                    {
                        OriginalFilePath = wordTemplate.FileName,
                        RootDir = dir
                    });
                }

                var manual = wordTemplate.Manual;
                if (manual != null)
                {
                    var templatePath = Path.Combine(dir, manual.Template);
                    var previewPath = manual.Preview != null ? Path.Combine(dir, manual.Preview) : null;
                    var imageNode = new WordTemplateImageNode(manual.Image.MaxWidth, manual.Image.MaxHeight);

                    templates.Add(new WordManualTemplate(name, new Version(3, 0), templatePath, imageNode, previewPath)
                    {
                        OriginalFilePath = wordTemplate.FileName,
                        RootDir = dir
                    });
                }

                return templates.ToArray();
            }

            var wordPressTemplate = template as FileV3WordPressTemplate;
            if (wordPressTemplate != null)
            {
                // WordPress templates carry no assets at any level; the article, chapter and
                // manual nodes each take only a template path.
                if (wordPressTemplate.Article != null)
                {
                    var previewPath = wordPressTemplate.Article.Preview != null
                        ? Path.Combine(dir, wordPressTemplate.Article.Preview)
                        : null;
                    var templatePath = Path.Combine(dir, wordPressTemplate.Article.TemplateFilePath);

                    templates.Add(new WordPressArticleTemplate(name, version, templatePath, previewPath)
                    {
                        OriginalFilePath = wordPressTemplate.FileName,
                        RootDir = dir
                    });
                }

                // As with XML, a manual is built only when ManualTemplate is present, and its
                // article and chapter nodes stay null when their entries are absent.
                if (wordPressTemplate.Manual != null && wordPressTemplate.Manual.ManualTemplate != null)
                {
                    WordPressManualTemplateArticleNode articleNode = null;
                    if (wordPressTemplate.Manual.ArticleTemplate != null)
                    {
                        var path = Path.Combine(dir, wordPressTemplate.Manual.ArticleTemplate.TemplateFilePath);
                        articleNode = new WordPressManualTemplateArticleNode(path);
                    }

                    WordPressManualTemplateChapterNode chapterNode = null;
                    if (wordPressTemplate.Manual.ChapterTemplate != null)
                    {
                        var path = Path.Combine(dir, wordPressTemplate.Manual.ChapterTemplate.TemplateFilePath);
                        chapterNode = new WordPressManualTemplateChapterNode(path);
                    }


                    var previewPath = wordPressTemplate.Manual.Preview != null
                        ? Path.Combine(dir, wordPressTemplate.Manual.Preview)
                        : null;
                    var templatePath = Path.Combine(dir, wordPressTemplate.Manual.ManualTemplate.TemplateFilePath);
                    var manualNode = new WordPressManualTemplateManualNode(templatePath);
                    templates.Add(new WordPressManualTemplate(name, version, articleNode, chapterNode, manualNode,
                        previewPath)
                    {
                        OriginalFilePath = wordPressTemplate.FileName,
                        RootDir = dir
                    });
                }

                return templates.ToArray();
            }

            // Reached when the model is a FileV3Template subtype that none of the branches above
            // handle.
            throw new NotSupportedException("Unsupported file template version: " + template.GetType());
        }

        /// <summary>
        /// Loads every template directory directly under one format folder, in the order
        /// Directory.GetDirectories returns them; deeper nested folders are not searched. A folder
        /// that does not exist yields an empty array.
        /// </summary>
        private static ITemplate[] SyncTemplates(string path)
        {
            var templates = new List<ITemplate>();
            if (Directory.Exists(path))
            {
                foreach (var templateDir in Directory.GetDirectories(path))
                {
                    // A bad template directory (missing config.xml, invalid XML, unknown engine or
                    // unsupported version) is logged and skipped, so its sibling directories still
                    // load. Because ToTemplate runs inside the same try, a V3 config that fails
                    // partway contributes none of its templates.
                    try
                    {
                        // FileTemplateBase is the serializer type unless the root element names
                        // one of the four V2 classes that ReadConfigFile checks for.
                        FileTemplateBase fileTemplate = ReadConfigFile<FileTemplateBase>(templateDir);
                        templates.AddRange(ToTemplate(fileTemplate));
                    }
                    catch (Exception ex)
                    {
                        PDLog.Error(ex, "Could not load template.");
                    }
                }
            }

            var templatesArray = templates.ToArray();
            return templatesArray;
        }
    }
}
