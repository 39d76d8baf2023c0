/*
 * Exports an article as one HTML page with an assets folder next to it. DoExport blocks on the
 * base class's model builder. It then copies the template's css and js folders into the model's
 * assets directory and the template file into the export folder, and renders that copy in place
 * with Razor against a V1 output model. Finally it copies the assets directory to a
 * "<name>_Assets" folder next to the output file and copies the rendered page to the output path.
 * TryCancel is called between these stages. The result lists the copied asset files as paths
 * relative to the output folder.
 */
using CookComputing.XmlRpc;
using SOLVARIO.Common;
using SOLVARIO.Common.Data;
using SOLVARIO.Common.Data.Template;
using SOLVARIO.Outputs.Data;
using RazorEngine;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security;

namespace SOLVARIO.Outputs.Local.Html {
    public class HtmlExporter : DocumentExporter {
        /// <summary>
        /// Names of the template subfolders that are carried into the assets directory.
        /// </summary>
        private static class HtmlConstants {
            public const string CssFolderName = "css";
            public const string JsFolderName = "js";
            public const string ImagesFolderName = "images";
        }

        private readonly HtmlExporterConfig _properties;
        public HtmlExporter(DocumentBase document, HtmlExporterConfig properties)
            : base(document, properties) {
            _properties = properties;
        }

        protected override ExportResult DoExport() {
            // The model is built by blocking on the asynchronous builder. The cast means only
            // article models are accepted; any other model type fails here with an invalid cast.
            TryCancel();
            //Build export model
            ExportArticle exported = (ExportArticle)BuildExportModelAsync().Result;
            TryCancel();
            // The template must be an HtmlArticleTemplate, because its RootDir and TemplatePath
            // drive the copying and rendering below.
            var config = ((HtmlArticleTemplate)_properties.Template);

            // Template assets go into the model's assets directory, while the template file goes
            // into the export folder, where it is rendered in place further down.
            TryCancel();
            //Create export directory structure,
            CopyDirectory(config.RootDir, _exportFolderPath, exported.AssetsDir, config);

            // The assets folder sits next to the output file and is named after it: for
            // C:\out\guide.html it is C:\out\guide_Assets.
            TryCancel();
            //Prepare export content
            var assetsSubFolder = Path.Combine(
                Path.GetDirectoryName(_properties.OutputFilePath),
                string.Format("{0}_Assets", Path.GetFileNameWithoutExtension(_properties.OutputFilePath)));
            // The BaseDirectory passed to the mapper is replaced on the next statement.
            var templateModel = Mapper.ToOutputV1(exported, new OutputArticleV1MapOptions {
                BaseDirectory = _exportFolderPath,
                ImagePathFormat = null
            });
            // BaseDirectory becomes the path GetRelativePathToDir gives for the assets directory
            // against the export folder, ending in a slash so asset names can be appended to it.
            templateModel.BaseDirectory = exported.AssetsDir.GetRelativePathToDir(_exportFolderPath, true) + "/";

            // Rendering works on the copy placed in the export folder, which is overwritten with
            // the Razor output, so the template under RootDir is left unchanged.
            TryCancel();
            //Prepare template
            string templatePath = Path.Combine(
                _exportFolderPath,
                Path.GetFileName(config.TemplatePath));
            string parsedContent = Razor.Parse(File.ReadAllText(templatePath), templateModel);
            File.WriteAllText(templatePath, parsedContent);

            TryCancel();
            // Each entry is relative to the output folder and starts with the assets folder name.
            // For example, C:\out\guide_Assets\css\site.css loses the folder prefix and its
            // leading separator and becomes guide_Assets\css\site.css.
            var additionalFiles = new List<string>();
            DirectoryExtensions.Copy(exported.AssetsDir, assetsSubFolder, true);
            var assetsFolderName = Path.GetFileName(assetsSubFolder);
            additionalFiles.AddRange(Directory.GetFiles(assetsSubFolder, "*", SearchOption.AllDirectories)
                .Select(f => Path.Combine(assetsFolderName, f.Substring(assetsSubFolder.Length).TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar))));

            // Overwrites any existing file at the output path.
            File.Copy(templatePath, _properties.OutputFilePath, true);
            return new HtmlExportResult(
                Path.GetDirectoryName(_properties.OutputFilePath),
                Path.GetFileName(_properties.OutputFilePath),
                additionalFiles.ToArray());
        }

        /// <summary>
        /// Copies the template root's css and js folders into the assets destination; a folder the
        /// template lacks is still created empty at the destination.
        /// </summary>
        protected void CopyDirectory(string source, string destinationRoot, string destinationAssets, HtmlArticleTemplate config) {
            Action<string, string> copy = (source1, destination1) => {
                if (!Directory.Exists(source1)) {
                    if (!Directory.Exists(destination1)) {
                        Directory.CreateDirectory(destination1);
                    }
                } else {
                    DirectoryExtensions.Copy(source1, destination1, true);
                }
            };

            copy(Path.Combine(config.RootDir, HtmlConstants.CssFolderName), Path.Combine(destinationAssets, HtmlConstants.CssFolderName));
            copy(Path.Combine(config.RootDir, HtmlConstants.JsFolderName), Path.Combine(destinationAssets, HtmlConstants.JsFolderName));
            // Copied without overwrite, so a file of the same name already in the export folder
            // makes File.Copy throw.
            File.Copy(config.TemplatePath, Path.Combine(destinationRoot, Path.GetFileName(config.TemplatePath)));
        }
        /// <summary>
        /// Variant that also covers images and records each copied file in additionalFiles as a
        /// path relative to destinationRoot.
        /// </summary>
        protected void CopyDirectory(string source, string destinationRoot, string destinationAssets, List<string> additionalFiles) {
            Action<string, string> copy = (source1, destination1) => {
                // The destination is created even when the source is missing, so each asset folder
                // exists afterwards.
                if (!Directory.Exists(destination1)) {
                    Directory.CreateDirectory(destination1);
                }
                if (!Directory.Exists(source1)) {
                    return;
                }

                // The subfolder tree is recreated first by swapping the source prefix for the
                // destination, so the file copies below find every target folder.
                var dirEntries = Directory.GetDirectories(source1, "*", SearchOption.AllDirectories);
                foreach (string dirPath in dirEntries) {
                    string newDirectoryPath = dirPath.Replace(source1, destination1);
                    Directory.CreateDirectory(newDirectoryPath);
                }
                // Root is the destination relative to destinationRoot: with destinationRoot C:\exp
                // and destination C:\exp\assets\css it is assets\css once the leading separator is
                // dropped.
                var root = destination1.Replace(destinationRoot, "");
                if (root.StartsWith(Path.DirectorySeparatorChar.ToString(CultureInfo.InvariantCulture))) {
                    root = root.Remove(0, 1);
                }
                var fileEntries = Directory.GetFiles(source1, "*.*", SearchOption.AllDirectories);
                foreach (string filePath in fileEntries) {
                    string newFilePath = filePath.Replace(source1, destination1);
                    File.Copy(filePath, newFilePath, true);
                    // With source C:\src\css, the file C:\src\css\a\b.css is copied to
                    // C:\exp\assets\css\a\b.css and recorded as assets\css\a\b.css.
                    additionalFiles.Add(Path.Combine(root, newFilePath.Replace(destination1 + Path.DirectorySeparatorChar, "")));
                }
            };


            copy(Path.Combine(source, HtmlConstants.CssFolderName), Path.Combine(destinationAssets, HtmlConstants.CssFolderName));
            copy(Path.Combine(source, HtmlConstants.JsFolderName), Path.Combine(destinationAssets, HtmlConstants.JsFolderName));
            copy(Path.Combine(source, HtmlConstants.ImagesFolderName), Path.Combine(destinationAssets, HtmlConstants.ImagesFolderName));
        }
    }
}
