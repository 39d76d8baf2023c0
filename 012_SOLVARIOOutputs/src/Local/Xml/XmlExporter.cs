/*
 * Exports an article or manual through an XML template. DoExport builds the export model, copies
 * the template's assets, then picks a writer by template version and engine. Article templates
 * below version 3.0 use Razor or a single XSL stylesheet over the V1 or V2 model. Version 3.0
 * articles and manuals use XslExportEngine over the V3 model, and a manual can also yield one file
 * per chapter and article, cross-linked by relative paths. Each writer fills a working folder,
 * copies it to the output file's directory and reports export-folder entries other than the main
 * file as additional files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Xsl;
using SOLVARIO.Common;
using SOLVARIO.Common.Data;
using SOLVARIO.Common.Data.Template;
using SOLVARIO.Outputs.Data;
using SOLVARIO.Outputs.Engines;
using RazorEngine;

namespace SOLVARIO.Outputs.Local.Xml
{
    public class XmlExporter : DocumentExporter
    {
        private static class XmlConstants
        {
            public const string ImagesFolderName = "images";
        }

        /// <summary>
        /// Typed reference to the settings also given to the base class; DoExport writes the assets
        /// folder name into it, so an export changes the caller's properties object.
        /// </summary>
        private readonly XmlExporterProperties _properties;

        public XmlExporter(DocumentBase document, XmlExporterProperties properties) : base(document, properties)
        {
            _properties = properties;
        }

        protected override ExportResult DoExport()
        {
            // The assets folder name is set before the model is built: an output of
            // C:\out\guide.xml gives guide_Assets.
            if (Mode == DocumentExportMode.Article)
            {
                _properties.ArticleAssetsDirectoryFormat = String.Format("{0}_Assets", Path.GetFileNameWithoutExtension(_properties.OutputFileName));
            }
            else if (Mode == DocumentExportMode.Manual)
            {
                _properties.ManualAssetsDirectoryFormat = String.Format("{0}_Assets", Path.GetFileNameWithoutExtension(_properties.OutputFileName));
            }

            TryCancel();

            // Blocks until the model is built; a failure surfaces as an AggregateException
            // wrapping the original error.
            var exported = BuildExportModelAsync().Result;

            TryCancel();

            if (Mode == DocumentExportMode.Article)
            {
                // The casts assume the template and model types match the mode; a mismatch throws
                // InvalidCastException.
                var config = (XmlArticleTemplate)_properties.Template;
                var article = (ExportArticle)exported;
                PrepareExportAssets(config, article.AssetsDir);

                TryCancel();

                // Any version other than exactly 3.0 takes the older path, where only the Razor
                // and Xsl engines are handled; anything else falls through to the exception at the
                // end.
                if(config.Version != new Version(3, 0))
                {
                    if (config.Engine == TemplateEngine.Razor)
                        return ExportUsingRazor(config, article);
                    else if (config.Engine == TemplateEngine.Xsl)
                        return ExportUsingXsl(config, article);
                }
                else if (config.Version == new Version(3, 0))
                {
                    // template v3 supports only xsl
                    return ExportUsingXslV3(config, article);
                }
            }
            else if (Mode == DocumentExportMode.Manual)
            {
                var config = (XmlManualTemplate)_properties.Template;
                var manual = (ExportManual)exported;

                PrepareExportAssets(config, manual.AssetsDir);

                TryCancel();

                // Manual templates are written only for version 3.0; any other version falls
                // through to the exception below.
                if (config.Version == new Version(3, 0))
                {
                    // template v3 supports only xsl
                    return ExportUsingXslV3(config, manual);
                }
            }

            // Reached for an unhandled engine or version, and for any mode other than Article or
            // Manual.
            throw new InvalidOperationException("Unsupported exporting engine");
        }

        [Obsolete]
        private ExportResult ExportUsingXsl(XmlArticleTemplate config, ExportArticle exported)
        {
            var outputFileDir = Path.GetDirectoryName(_properties.OutputFileName);
            var outputFileName = Path.GetFileName(_properties.OutputFileName);
            
            // Model paths use forward slashes and are based on the export folder; the next lines
            // record the output file's name and final directory.
            OutputArticleV2 output = Mapper.ToOutputV2(exported, new OutputArticleV2MapOptions
            { 
                BackslashInPath = false,
                BaseDirectory = _exportFolderPath
            });

            output.RelativeFileSystemPath = outputFileName;
            output.RootDir = outputFileDir;

            TryCancel();

            // For output C:\out\a.xml the serialized model goes to a.xml.raw in the export folder
            // and the transform writes a.xml there, which becomes the main file.
            var tempFilePath = Path.Combine(_exportFolderPath, outputFileName + ".raw"); // temporary output file
            var tempFileProcessedPath = Path.Combine(_exportFolderPath, outputFileName); // temporary output file for postprocessed content. IN FACT THIS IS MAIN FILE

            using (var stream = File.OpenWrite(tempFilePath))
            {
                var s = new XmlSerializer(output.GetType());
                s.Serialize(stream, output);
            }

            var xslt = new XslCompiledTransform();
            xslt.Load(config.TemplatePath);
            xslt.Transform(tempFilePath, tempFileProcessedPath);

            TryCancel();

            // Deleting the raw file before the folder is listed keeps it out of both the reported
            // files and the copy.
            File.Delete(tempFilePath);

            // Removing the main file's bare name from the export folder listing leaves the assets
            // and other entries as additional files.
            List<string> resultFiles = DirectoryExtensions.GetListOfFoldersAndFiles(_exportFolderPath).ToList();
            resultFiles.Remove(outputFileName);
            DirectoryExtensions.Copy(_exportFolderPath, outputFileDir, true);

            return new XmlExportResult(output, outputFileDir, outputFileName, resultFiles.ToArray());
        }

        /// <summary>
        /// New export engine for version 3 of templates.
        /// Rich-semantics templates support
        /// </summary>
        private ExportResult ExportUsingXslV3(XmlArticleTemplate config, ExportArticle exported)
        {
            var outputFileDir = Path.GetDirectoryName(_properties.OutputFileName);
            var outputFileName = Path.GetFileName(_properties.OutputFileName);

            // Mapped with default options and no third argument; the lines below point the model
            // at the output file name and directory.
            OutputV3Article output = Mapper.ToOutputV3(
                exported,
                new OutputV3ArticleMapOptions(),
                null);

            TryCancel();

            output.RelativePath = outputFileName;
            output.RelativeFileSystemPath = outputFileName;
            output.RootDir = outputFileDir;

            var engine = new XslExportEngine(config.TemplatePath);
            var tempFileProcessedPath = Path.Combine(_exportFolderPath, outputFileName); // temporary output file for postprocessed content. IN FACT THIS IS MAIN FILE
            // The engine serializes the model, transforms it into the export folder and deletes
            // its own intermediate file.
            engine.Do(output, tempFileProcessedPath);

            TryCancel();

            DirectoryExtensions.Copy(_exportFolderPath, outputFileDir, true);

            var list = DirectoryExtensions.GetListOfFoldersAndFiles(_exportFolderPath).ToList();
            list.Remove(Path.GetFileName(outputFileName));
            return new XmlExportResult(output, outputFileDir, outputFileName, list.ToArray());
        }

        /// <summary>
        /// Export Manual v3 version
        /// Rich-semantics templates support
        /// </summary>
        private ExportResult ExportUsingXslV3(XmlManualTemplate config, ExportManual exported)
        {
            var outputFileDir = Path.GetDirectoryName(_properties.OutputFileName);

            // The template's Split setting goes to the mapper; the resulting model's RootDir is
            // the working folder for everything below.
            OutputV3Manual output = Mapper.ToOutputV3(
                exported,
                new OutputV3ManualMapOptions()
                {
                    Split = config.Split
                });

            TryCancel();

            var outputFileName = Path.GetFileName(_properties.OutputFileName);

            // main manual

            var manualFile = Path.Combine(output.RootDir, outputFileName);

            // configure exporters
            XslExportEngine chapterConverter = null;
            // Chapter and Article templates are optional; without one, no per-chapter or
            // per-article files are created, and without an article template no articles are
            // linked.
            if (config.Chapter != null)
                chapterConverter = new XslExportEngine(config.Chapter.TemplatePath);

            XslExportEngine articleConverter = null;
            if (config.Article != null)
                articleConverter = new XslExportEngine(config.Article.TemplatePath);


            // Declared outside the chapter loop, so the previous/next chain runs across chapters:
            // a chapter's first article links back to the previous chapter's last article.
            OutputV3Article prevArticle = null;

            // create articles and chapters

            foreach (var chapter in output.Chapters)
            {
                foreach (var article in chapter.Articles)
                {
                    var dir = Path.Combine(output.RootDir, article.RootDir);
                    var articleFileName = article.Title.NormalizeForFileName() + _properties.OutputExtension;

                    // build article manifest
                    if (articleConverter != null)
                    {
                        var articleFile = Path.Combine(dir, articleFileName);
                        articleFile = articleFile.NextAvailableFileName();
                        // The empty file takes the name before the next article's name is chosen;
                        // the content is written in the export pass further down.
                        File.Create(articleFile).Dispose();

                        // Both paths start relative to the working root; later passes read
                        // RelativeFileSystemPath back to rebuild the article's full path.
                        article.RelativePath = articleFile.GetRelativePathToDir(output.RootDir);
                        article.RelativeFileSystemPath = article.RelativePath;
                        article.Manual.RelativePath = manualFile.GetRelativePathToFile(articleFile);
                    }
                }

                if (chapterConverter != null)
                {
                    // create chapter
                    var chapterDir = Path.Combine(output.RootDir, chapter.RootDir);
                    var chapterFilePath = Path.Combine(chapterDir, chapter.Title.NormalizeForFileName() + _properties.OutputExtension);
                    chapterFilePath = chapterFilePath.NextAvailableFileName();
                    File.Create(chapterFilePath).Dispose();

                    chapter.RelativePath = chapterFilePath.GetRelativePathToDir(output.RootDir);
                    chapter.RelativeFileSystemPath = chapter.RelativePath;
                    chapter.Manual.RelativePath = manualFile.GetRelativePathToFile(chapterFilePath);

                    // update chapter's articles manifests
                    foreach (var article in chapter.Articles)
                    {
                        // Rebuilds the full path from the root-relative RelativeFileSystemPath.
                        // RelativePath is then rewritten relative to the chapter folder, so the
                        // chapter file is serialized with links valid from its own location.
                        var articleFilePath = Path.Combine(output.RootDir, article.RelativeFileSystemPath);
                        article.RelativePath = articleFilePath.GetRelativePathToDir(chapterDir); // from chapter
                        article.Chapter.RelativePath = chapterFilePath.GetRelativePathToFile(articleFilePath);
                        article.Chapter.RelativeFileSystemPath = article.Chapter.RelativePath;
                    }

                    // export chapter
                    chapterConverter.Do(chapter, chapterFilePath);
                }

                // process articles
                if(articleConverter != null)
                {
                    foreach (var article in chapter.Articles)
                    {
                        var thisArticle = Path.Combine(output.RootDir, article.RelativeFileSystemPath);
                        // RelativePath goes back to root-relative only after the chapter was
                        // exported with chapter-relative paths, so the chapter export must stay
                        // before this loop.
                        article.RelativePath = thisArticle.GetRelativePathToDir(output.RootDir);

                        // creates lineed articles in the chapter
                        if (prevArticle != null)
                        {
                            // Both link directions are filled when the later article is reached,
                            // so the last article gets no next link and the first none back.
                            article.PrevArticle.RelativePath = Path.Combine(output.RootDir, prevArticle.RelativeFileSystemPath).GetRelativePathToFile(thisArticle);
                            article.PrevArticle.RelativeFileSystemPath = prevArticle.RelativeFileSystemPath;

                            prevArticle.NextArticle.RelativePath = thisArticle.GetRelativePathToFile(Path.Combine(output.RootDir, prevArticle.RelativeFileSystemPath));
                            prevArticle.NextArticle.RelativeFileSystemPath = article.RelativeFileSystemPath;
                        }

                        prevArticle = article;
                    }
                }
            }

            // export articles
            if (articleConverter != null)
            {
                // Articles are written only after every link is set, because an article's next
                // link is known only once the following article has been processed.
                foreach (var chapter in output.Chapters)
                {
                    foreach (var article in chapter.Articles)
                    {
                        var thisArticle = Path.Combine(output.RootDir, article.RelativeFileSystemPath);
                        articleConverter.Do(article, thisArticle);
                    }
                }
            }

            // The working root is kept for the copy below while the model switches to the final
            // directory and file name, so the serialized manual carries its final location.
            var tempOutputDir = output.RootDir;
            output.RootDir = outputFileDir;
            output.RelativePath = outputFileName;

            // export manual
            XslExportEngine manualExportEngine = new XslExportEngine(config.Manual.TemplatePath);
            // Manual is required: unlike Chapter and Article it is used without a null check. The
            // manual file is written inside the working root and then copied out with everything
            // else.
            manualExportEngine.Do(output, manualFile);

            DirectoryExtensions.Copy(tempOutputDir, outputFileDir, true);

            // Set after the manual was written, so it reaches the returned model but not the
            // manual file.
            output.RelativeFileSystemPath = outputFileName;
            var list = DirectoryExtensions.GetListOfFoldersAndFiles(_exportFolderPath).ToList();
            list.Remove(Path.GetFileName(outputFileName));
            return new XmlExportResult(output, outputFileDir, outputFileName, list.ToArray());
        }

        /// <summary>
        /// Export to Xml before version 3.0
        /// Not semantic templates
        /// </summary>
        [Obsolete]
        private ExportResult ExportUsingRazor(XmlArticleTemplate config, ExportArticle exported)
        {
            var outputFileDir = Path.GetDirectoryName(_properties.OutputFileName);
            var outputFileName = Path.GetFileName(_properties.OutputFileName);

            OutputArticleV1 output = Mapper.ToOutputV1(exported, new OutputArticleV1MapOptions
                                                                     {
                                                                         BackslashInPath = false,
                                                                         BaseDirectory = _exportFolderPath,
                                                                         ImagePathFormat = null
                                                                     });

            TryCancel();

            var tempFilePath = Path.Combine(_exportFolderPath, outputFileName);
            
            // Razor renders the template text with the model, and the result is written as the
            // main file with no XSL step.
            string xml = Razor.Parse(File.ReadAllText(config.TemplatePath), output);

            File.WriteAllText(tempFilePath, xml);

            TryCancel();

            var resultFiles = DirectoryExtensions.GetListOfFoldersAndFiles(_exportFolderPath).ToList();
            resultFiles.Remove(outputFileName);

            DirectoryExtensions.Copy(_exportFolderPath, outputFileDir, true);
            return new XmlExportResult(output, outputFileDir, outputFileName, resultFiles.ToArray());
        }

        protected void PrepareExportAssets(IXmlTemplate template, string assetsDestination)
        {
            // Copies a source directory recursively; when the source directory is missing, only
            // the destination is created, so a missing asset folder yields an empty folder rather
            // than an error.
            var copy = new Action<string, string>((source1, destination1) =>
            {
                if (!Directory.Exists(source1))
                {
                    if (!Directory.Exists(destination1))
                        Directory.CreateDirectory(destination1);
                    return;
                }

                DirectoryExtensions.Copy(source1, destination1, true);
            });

            // An entry that is an existing file is copied with overwrite into the destination
            // under its own name. Anything else is treated as a directory copied to a subfolder of
            // that name, so C:\tpl\img becomes destination\img. A null list copies nothing.
            var copyAssets = new Action<string[], string>((source, destination1) =>
            {
                if (source == null)
                    return;
                foreach (var fileName in source)
                {
                    if (File.Exists(fileName))
                        File.Copy(fileName, Path.Combine(destination1, Path.GetFileName(fileName)), true);
                    else
                        copy.Invoke(fileName, Path.Combine(destination1, Path.GetFileName(fileName)));
                }
            });

            // Only the article template's assets, or for manuals the Manual sub-template's assets,
            // are copied; other modes copy nothing.
            if (Mode == DocumentExportMode.Article)
            {
                var articleConfig = (XmlArticleTemplate)template;
                copyAssets.Invoke(articleConfig.Assets, assetsDestination);
            }
            else if (Mode == DocumentExportMode.Manual)
            {
                var manualConfig = (XmlManualTemplate)template;
                copyAssets.Invoke(manualConfig.Manual.Assets, assetsDestination);
            }
        }
    }
}
