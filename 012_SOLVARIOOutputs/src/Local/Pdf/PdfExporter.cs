/*
 * Exports an article or a manual to one PDF file by rendering HTML pages and passing them to
 * Html2PdfConverter. DoExport names the assets folder after the output file, blocks on the base
 * class's model builder and then chooses a path. Articles whose template version is not 3.0 go
 * through Razor templates copied into the export folder. Version 3.0 articles and all manuals
 * first get their template assets copied, then are transformed by XSL templates. Every path adds
 * the optional cover page, the optional contents page and then the main page, in that order.
 */
using SOLVARIO.Common;
using SOLVARIO.Common.Data.Template;
using SOLVARIO.Outputs.Data;
using SOLVARIO.Outputs.Html2Pdf;
using SOLVARIO.Outputs.Local.Xml;
using SOLVARIO.Outputs.Engines;
using Se7enRedLines;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using SOLVARIO.Common.Data;
using RazorEngine;

namespace SOLVARIO.Outputs.Local.Pdf {
    public class PdfExporter : DocumentExporter {
        /// <summary>
        /// DoExport also writes to this object, setting the assets folder format for the current
        /// mode.
        /// </summary>
        private PdfExporterProperties _properties;

        public PdfExporter(DocumentBase document, PdfExporterProperties properties)
            : base(document, properties) {
            _properties = properties;
        }

        /// <summary>
        /// Subfolder names of a template root that the Razor path copies into the export folder.
        /// </summary>
        private static class PdfConstants {
            public const string CssFolderName = "css";
            public const string JsFolderName = "js";
            public const string ImagesFolderName = "images";
        }

        protected override ExportResult DoExport() {
            // The assets folder format is set from the output file name before the model is built;
            // report.pdf gives report_Assets. Only the property for the current mode changes.
            if (Mode == DocumentExportMode.Article) {
                _properties.ArticleAssetsDirectoryFormat = string.Format("{0}_Assets",
                    Path.GetFileNameWithoutExtension(_properties.OutputFileName));
            } else if (Mode == DocumentExportMode.Manual) {
                _properties.ManualAssetsDirectoryFormat = string.Format("{0}_Assets",
                    Path.GetFileNameWithoutExtension(_properties.OutputFileName));
            }

            // The model is built by blocking on the asynchronous builder; TryCancel is called
            // before and after.
            TryCancel();
            //Build export model
            var exported = BuildExportModelAsync().Result;
            TryCancel();
            // For articles, the template must be a PdfArticleTemplate and the model an
            // ExportArticle, otherwise the casts throw.
            if (Mode == DocumentExportMode.Article) {
                var config = (PdfArticleTemplate)_properties.Template;
                var exportedArticle = (ExportArticle)exported;
                // Any version other than exactly 3.0 takes the Razor path, including higher ones.
                // Version equality compares every component, so a template at 3.0.0 is not equal
                // to 3.0 and also goes to Razor.
                if (config.Version != new Version(3, 0)) {
                    return DoExportUsingRazor(config, exportedArticle);
                } else {
                    PrepareExportAssets(config, exportedArticle.AssetsDir);
                    TryCancel();
                    if (config.Version == new Version(3, 0)) {
                        return ExportUsingXslV3(config, exportedArticle);
                    }
                }
            } else if (Mode == DocumentExportMode.Manual) {
                // Manuals have no Razor path. Their assets are copied before the version is
                // checked, so an unsupported version still copies them and then throws below.
                var config = (PdfManualTemplate)_properties.Template;
                var exportedManual = (ExportManual)exported;
                PrepareExportAssets(config, exportedManual.AssetsDir);
                TryCancel();
                if (config.Version == new Version(3, 0)) {
                    return ExportUsingXslV3(config, exportedManual);
                }
            }
            // Reached only for manual templates whose version is not 3.0, or for a mode that is
            // neither Article nor Manual.
            throw new NotSupportedException("PdfExporter only supporter pdf template v1");
        }

        /// <summary>
        /// Writes its intermediate pages under the model's RootDir with random names, so exports
        /// into the same folder get distinct files. The steps match the article overload, but
        /// mapping uses manual options.
        /// </summary>
        private ExportResult ExportUsingXslV3(PdfManualTemplate config, ExportManual exported) {
            var exportDir = exported.RootDir;
            // GetRandomFileName already carries a three-letter extension, so the page is named
            // like k3l2m1n0.abc.html.
            var htmlPath = Path.Combine(exportDir, Path.GetRandomFileName() + ".html");
            string coverHtmlPath = null;
            string tocXslPath = null;
            // The cover and contents files get paths only when the template names a cover or
            // contents template; a null path skips both their transform and their page.
            if (config.CoverTemplatePath != null) {
                coverHtmlPath = Path.Combine(exportDir, Path.GetRandomFileName() + ".html");
            }
            if (config.TocTemplatePath != null) {
                tocXslPath = Path.Combine(exportDir, Path.GetRandomFileName() + ".xsl");
            }

            // This one V3 model feeds the main, cover and contents transforms.
            var outputV3 = Mapper.ToOutputV3(exported, new OutputV3ManualMapOptions());

            TryCancel();
            var xslEngine = new XslExportEngine(config.TemplatePath);
            xslEngine.Do(outputV3, htmlPath);
            TryCancel();

            if (coverHtmlPath != null) {
                var coverXslEngine = new XslExportEngine(config.CoverTemplatePath);
                coverXslEngine.Do(outputV3, coverHtmlPath);
                TryCancel();
            }

            if (tocXslPath != null) {
                var contentXslEngine = new XslExportEngine(config.TocTemplatePath);
                contentXslEngine.Do(outputV3, tocXslPath);
                TryCancel();
            }

            // The converter writes the PDF to OutputFileName; pages are added as cover, contents,
            // then the main page.
            var converter = new Html2PdfConverter(_properties.OutputFileName, new GlobalOptions {
                Title = exported.Title,
                EnableSmartShrinking = false
            });
            if (!string.IsNullOrEmpty(coverHtmlPath)) {
                converter.Add(new HtmlCoverPage(coverHtmlPath, new HtmlCoverPageOptions()));
            }
            if (!string.IsNullOrEmpty(tocXslPath)) {
                converter.Add(new HtmlToCPage(tocXslPath, new HtmlToCPageOptions()));
            }
            converter.Add(new HtmlPage(htmlPath, new HtmlPageOptions()));

            converter.Convert();

            return new PdfExportResult(_properties.OutputFileName);
        }
        /// <summary>
        /// Same flow as the manual overload; only the mapper call differs, taking article options
        /// and an extra null argument.
        /// </summary>
        private ExportResult ExportUsingXslV3(PdfArticleTemplate config, ExportArticle exported) {
            var exportDir = exported.RootDir;
            var htmlPath = Path.Combine(exportDir, Path.GetRandomFileName() + ".html");
            string coverHtmlPath = null;
            string tocXslPath = null;
            if (config.CoverTemplatePath != null) {
                coverHtmlPath = Path.Combine(exportDir, Path.GetRandomFileName() + ".html");
            }
            if (config.TocTemplatePath != null) {
                tocXslPath = Path.Combine(exportDir, Path.GetRandomFileName() + ".xsl");
            }

            var outputV3 = Mapper.ToOutputV3(exported, new OutputV3ArticleMapOptions(), null);

            TryCancel();
            var xslEngine = new XslExportEngine(config.TemplatePath);
            xslEngine.Do(outputV3, htmlPath);
            TryCancel();

            if (coverHtmlPath != null) {
                var coverXslEngine = new XslExportEngine(config.CoverTemplatePath);
                coverXslEngine.Do(outputV3, coverHtmlPath);
                TryCancel();
            }

            if (tocXslPath != null) {
                var contentXslEngine = new XslExportEngine(config.TocTemplatePath);
                contentXslEngine.Do(outputV3, tocXslPath);
                TryCancel();
            }

            var converter = new Html2PdfConverter(_properties.OutputFileName, new GlobalOptions {
                Title = exported.Title,
                EnableSmartShrinking = false
            });
            if (!string.IsNullOrEmpty(coverHtmlPath)) {
                converter.Add(new HtmlCoverPage(coverHtmlPath, new HtmlCoverPageOptions()));
            }
            if (!string.IsNullOrEmpty(tocXslPath)) {
                converter.Add(new HtmlToCPage(tocXslPath, new HtmlToCPageOptions()));
            }
            converter.Add(new HtmlPage(htmlPath, new HtmlPageOptions()));

            converter.Convert();

            return new PdfExportResult(_properties.OutputFileName);
        }

        /// <summary>
        /// Marked obsolete, yet DoExport calls it for every article template whose version is not
        /// 3.0.
        /// </summary>
        [System.Obsolete]
        private ExportResult DoExportUsingRazor(PdfArticleTemplate config, ExportArticle exported) {
            // Template folders and files are copied into the export folder first; the renders
            // below overwrite those copies, never the originals.
            CopyDirectory(_exportFolderPath, config);
            TryCancel();
            // Map copies step images into the export folder's images folder, so it must run after
            // CopyDirectory has created that folder, or File.Copy finds no target directory.
            var templateModel = Map(exported);
            templateModel.BaseDirectory = "file:///{0}/".With(_exportFolderPath.Replace("\\", "/"));
            templateModel.IncludeSlidesInToC = _properties.IncludeSlidesInToC;
            TryCancel();
            //Prepare template
            var templatePath = Path.Combine(_exportFolderPath, Path.GetFileName(config.TemplatePath));

            // The copy of the main template is rendered in place with the model.
            string parsedContent = Razor.Parse<PdfTemplateModel>(File.ReadAllText(templatePath), templateModel);
            File.WriteAllText(templatePath, parsedContent);

            string coverPath = null;
            // The cover is rendered only when a cover template is set; otherwise coverPath stays
            // null and no cover page is added.
            if (!string.IsNullOrEmpty(config.CoverTemplatePath)) {
                coverPath = Path.Combine(_exportFolderPath, Path.GetFileName(config.CoverTemplatePath));
                parsedContent = Razor.Parse<PdfTemplateModel>(File.ReadAllText(coverPath), templateModel);
                File.WriteAllText(coverPath, parsedContent);
            }
            string tocPath = null;
            if (!string.IsNullOrEmpty(config.TocTemplatePath)) {
                tocPath = Path.Combine(_exportFolderPath, Path.GetFileName(config.TocTemplatePath));
                parsedContent = File.ReadAllText(tocPath);
                // The contents template must keep @title, @link, @backLink and @page unchanged.
                // Razor would treat these as code, so they are swapped to # before parsing and
                // swapped back afterwards.
                parsedContent = parsedContent.Replace("@title", "#title")
                    .Replace("@link", "#link")
                    .Replace("@backLink", "#backLink")
                    .Replace("@page", "#page");
                parsedContent = Razor.Parse<PdfTemplateModel>(parsedContent, templateModel);
                parsedContent = parsedContent.Replace("#title", "@title")
                    .Replace("#link", "@link")
                    .Replace("#backLink", "@backLink")
                    .Replace("#page", "@page");
                File.WriteAllText(tocPath, parsedContent);
            }
            TryCancel();
            // Pages are added as cover, contents, then the main page; a missing cover or contents
            // page is left out.
            var converter = new Html2PdfConverter(_properties.OutputFileName, new GlobalOptions {
                Title = exported.Title,
                EnableSmartShrinking = false
            });
            if (!string.IsNullOrEmpty(coverPath)) {
                converter.Add(new HtmlCoverPage(coverPath, new HtmlCoverPageOptions()));
            }
            if (!string.IsNullOrEmpty(tocPath)) {
                converter.Add(new HtmlToCPage(tocPath, new HtmlToCPageOptions()));
            }
            converter.Add(new HtmlPage(templatePath, new HtmlPageOptions()));

            converter.Convert();

            return new PdfExportResult(_properties.OutputFileName);
        }

        /// <summary>
        /// Builds the Razor model from an article. Along the way it copies each image step's file
        /// into the export folder's images folder and stores the image path relative to that
        /// folder.
        /// </summary>
        protected PdfTemplateModel Map(ExportArticle doc) {
            // The description is HTML-encoded before newlines become <br/>, so those tags are the
            // only markup: "a<b\nc" becomes "a&lt;b<br/>c".
            var temp = new PdfTemplateModel() {
                Title = doc.Title,
                Author = doc.Author.Name,
                Description = WebUtility.HtmlEncode(doc.Description).Replace("\n", "<br/>")
            };
            List<PdfTemplateModel.Step> steps = new List<PdfTemplateModel.Step>();
            // Sections are created once and shared: steps reference these same objects, and each
            // section's Steps array is filled after all steps exist.
            var sections = doc.Sections.Select(s => new PdfTemplateModel.Section {
                Id = s.Id,
                Title = s.Title
            }).ToArray();


            foreach (var step in doc.Steps) {
                // A step with no SectionId, or whose id matches no section, gets a null section
                // and appears only in the flat Steps list.
                var section = step.SectionId.HasValue ? sections.FirstOrDefault(s => s.Id.Equals(step.SectionId.Value)) : null;
                // Steps without image media keep an empty ImagePath.
                string imagePath = string.Empty;
                if (step.Media is ExportArticleMediaImage) {
                    ExportArticleMediaImage image = step.Media as ExportArticleMediaImage;
                    string name = Path.GetFileName(image.FileName);
                    // A name already taken in the images folder gets a random prefix, so step
                    // images that share a file name do not clash.
                    if (File.Exists(Path.Combine(_exportFolderPath, "images", name))) {
                        name = Path.GetFileNameWithoutExtension(Path.GetRandomFileName()) + "_" + name;
                    }
                    imagePath = Path.Combine(_exportFolderPath, "images", name);
                    File.Copy(image.FileName, imagePath);
                    // The model stores the path relative to the export folder, for example
                    // images\photo.png.
                    imagePath = Path.Combine("images", name);
                }
                steps.Add(new PdfTemplateModel.Step {
                    Id = step.Id,
                    Title = step.Title.Item2,
                    Description = step.Description.Item2,
                    Section = section,
                    ImagePath = imagePath,
                });
            }

            foreach (var section in sections) {
                // Each section receives its steps in article step order; a section without steps
                // gets an empty array.
                section.Steps = steps.Where(s => s.Section != null && s.Section.Id.Equals(section.Id)).ToArray();
            }

            temp.Sections = sections.ToArray();
            temp.Steps = steps.ToArray();



            return temp;
        }

        /// <summary>
        /// Copies the template root's css, js and images folders under destination. The main
        /// template is copied without overwrite, so an existing file of that name makes File.Copy
        /// throw. The cover and contents templates are copied only when set.
        /// </summary>
        protected void CopyDirectory(string destination, PdfArticleTemplate config) {
            Action<string, string> copy = (source1, destination1) => {
                if (!Directory.Exists(source1)) {
                    if (!Directory.Exists(destination1)) {
                        Directory.CreateDirectory(destination1);
                    }
                } else {
                    DirectoryExtensions.Copy(source1, destination1, true);
                }
            };

            copy(Path.Combine(config.RootDir, PdfConstants.CssFolderName), Path.Combine(destination, PdfConstants.CssFolderName));
            copy(Path.Combine(config.RootDir, PdfConstants.JsFolderName), Path.Combine(destination, PdfConstants.JsFolderName));
            copy(Path.Combine(config.RootDir, PdfConstants.ImagesFolderName), Path.Combine(destination, PdfConstants.ImagesFolderName));

            File.Copy(config.TemplatePath, Path.Combine(destination, Path.GetFileName(config.TemplatePath)));
            if (!string.IsNullOrEmpty(config.CoverTemplatePath)) {
                File.Copy(config.CoverTemplatePath, Path.Combine(destination, Path.GetFileName(config.CoverTemplatePath)));
            }
            if (!string.IsNullOrEmpty(config.TocTemplatePath)) {
                File.Copy(config.TocTemplatePath, Path.Combine(destination, Path.GetFileName(config.TocTemplatePath)));
            }
        }
        /// <summary>
        /// Copies the css, js and images folders of source into destination, creating empty ones
        /// for any that source lacks.
        /// </summary>
        protected void CopyDirectory(string source, string destination) {
            Action<string, string> copy = (source1, destination1) => {
                if (!Directory.Exists(source1)) {
                    if (!Directory.Exists(destination1)) {
                        Directory.CreateDirectory(destination1);
                    }
                } else {
                    DirectoryExtensions.Copy(source1, destination1, true);
                }
            };


            copy(Path.Combine(source, PdfConstants.CssFolderName), Path.Combine(destination, PdfConstants.CssFolderName));
            copy(Path.Combine(source, PdfConstants.JsFolderName), Path.Combine(destination, PdfConstants.JsFolderName));
            copy(Path.Combine(source, PdfConstants.ImagesFolderName), Path.Combine(destination, PdfConstants.ImagesFolderName));
        }
        /// <summary>
        /// Copies the template's listed asset paths straight under assetsDestination by their last
        /// name component; a null list copies nothing. A later file with the same name overwrites
        /// an earlier one.
        /// </summary>
        protected void PrepareExportAssets(IPdfTemplate template, string assetsDestination) {
            Action<string, string> copy = (source1, destination1) => {
                if (!Directory.Exists(source1)) {
                    if (!Directory.Exists(destination1)) {
                        Directory.CreateDirectory(destination1);
                    }
                } else {
                    DirectoryExtensions.Copy(source1, destination1, true);
                }
            };
            var copyFiles = new Action<string[], string>((source, destination1) => {
                if (source == null) {
                    return;
                }
                foreach (var sourcePath in source) {
                    // A file entry is copied as a file; any other entry is handled as a folder,
                    // and one that is not an existing folder only creates an empty folder of that name.
                    if (File.Exists(sourcePath)) {
                        File.Copy(sourcePath, Path.Combine(destination1, Path.GetFileName(sourcePath)), true);
                    } else {
                        copy(sourcePath, Path.Combine(destination1, Path.GetFileName(sourcePath)));
                    }
                }
            });
            // The template is cast by mode, so its type must match the mode; in any other mode
            // nothing is copied.
            if (Mode == DocumentExportMode.Article) {
                var articleTemplate = (PdfArticleTemplate)template;
                copyFiles(articleTemplate.Assets, assetsDestination);
            } else if (Mode == DocumentExportMode.Manual) {
                var manualTemplate = (PdfManualTemplate)template;
                copyFiles(manualTemplate.Assets, assetsDestination);
            }
        }
    }
}
