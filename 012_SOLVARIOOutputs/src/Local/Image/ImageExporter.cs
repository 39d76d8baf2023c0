/*
 * Copies every step image of an article or a manual into one output folder under sequential names.
 * DoExport blocks on the base class's model builder, creates the folder if needed and picks the
 * overload by the model's runtime type; any other model type raises NotSupportedException. Both
 * overloads number images from 1 in document order. They report the first image as the primary
 * file and the rest as additional files.
 */
using SOLVARIO.Common.Data;
using SOLVARIO.Outputs.Data;
using SOLVARIO.Outputs.Local;
using SOLVARIO.Outputs.Local.Image;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SOLVARIO.Outputs.Local.Image {
    public class ImageExporter : DocumentExporter {
        /// <summary>
        /// The placeholders are the prefix, the 1-based index padded to four digits, and the source
        /// extension: prefix "doc_", index 7 and ".png" give doc_image0007.png.
        /// </summary>
        public const string ImageFileNameFormat = "{0}image{1:D4}{2}";
        private readonly ImageExporterProperties _properties;
        public ImageExporter(DocumentBase document, ImageExporterProperties properties)
            : base(document, properties) {
            _properties = properties;
        }

        protected override ExportResult DoExport() {
            TryCancel();
            //Build export model
            var exported = BuildExportModelAsync().Result;
            TryCancel();
            if (!Directory.Exists(_properties.OutputPath)) {
                Directory.CreateDirectory(_properties.OutputPath);
            }

            if (exported is ExportArticle) {
                return Export(exported as ExportArticle, _properties.OutputPath);
            } else if (exported is ExportManual) {
                return Export(exported as ExportManual, _properties.OutputPath);
            }
            throw new NotSupportedException("Unsupported export model.");
        }
        private ExportResult Export(ExportArticle article, string outputPath) {
            var additionalFiles = new List<string>();
            int index = 0;
            // Only steps whose media is an image are taken, in step order; other steps neither get
            // a file nor use up an index.
            foreach (var step in article.Steps.Where(s => s.Media is ExportArticleMediaImage)) {
                var image = step.Media as ExportArticleMediaImage;
                index++;
                string fileName = string.Format(ImageFileNameFormat, _properties.ImageNamePrefix, index, Path.GetExtension(image.FileName));
                additionalFiles.Add(fileName);
                string targetPath = Path.Combine(outputPath, fileName);
                // Overwrites a file of the same name, so a repeat export with the same prefix
                // replaces the earlier images.
                File.Copy(image.FileName, targetPath, true);
            }
            // With no images, the primary file stays an empty string and the additional list is
            // empty.
            string primaryFile = string.Empty;
            if (additionalFiles.Count > 0) {
                primaryFile = additionalFiles[0];
                additionalFiles.RemoveAt(0);
            }

            return new ImageExportResult(outputPath, primaryFile, additionalFiles.ToArray());
        }
        private ExportResult Export(ExportManual manual, string outputPath) {
            var additionalFiles = new List<string>();
            // The index runs across all chapters and articles: two images in chapter one and one
            // in chapter two give 0001, 0002 and 0003.
            int index = 0;
            foreach (var chapter in manual.Chapters) {
                foreach (var article in chapter.Articles) {
                    foreach (var step in article.Steps.Where(s => s.Media is ExportArticleMediaImage)) {
                        var image = step.Media as ExportArticleMediaImage;
                        index++;
                        string fileName = string.Format(ImageFileNameFormat, _properties.ImageNamePrefix, index, Path.GetExtension(image.FileName));
                        additionalFiles.Add(fileName);
                        string targetPath = Path.Combine(outputPath, fileName);
                        File.Copy(image.FileName, targetPath, true);
                    }
                }
            }
            string primaryFile = string.Empty;
            if (additionalFiles.Count > 0) {
                primaryFile = additionalFiles[0];
                additionalFiles.RemoveAt(0);
            }
            return new ImageExportResult(outputPath, primaryFile, additionalFiles.ToArray());
        }
    }
}
