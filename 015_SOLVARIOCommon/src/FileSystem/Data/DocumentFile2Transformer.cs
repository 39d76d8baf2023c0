/*
 * Converts a parsed version 2 document into the DocumentArticle model and converts each serialized
 * annotation shape into its matching media drawing. FromFile walks sections and slides, and
 * MapToArticleStep builds one step per slide with an optional image. Each image's annotations go
 * through the ToMediaDrawing dispatcher, which casts to the concrete shape type and calls that
 * type's overload. Shapes built on PropertiesGraphicsRectangleBase share GetMediaRect,
 * GetMediaFont and GetDashStyle for their bounds, text styling and outline dashes. Each step,
 * section and drawing gets a new Guid, so converting the same file twice yields different ids.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows.Media;
using SOLVARIO.Common.Data;

namespace SOLVARIO.Common.FileSystem.Data
{
    public static class DocumentFile2Transformer
    {
        public static DocumentArticle FromFile(this DocumentFileV2 document)
        {
            var resultSections = new List<DocumentArticleSection>();
            var resultSteps = new List<DocumentArticleStep>();
            // A document holding just one untitled section is treated as having no sections: its
            // steps get no section id and the section list stays empty. Any other layout yields
            // one article section per file section, kept in file order, even when one of several
            // sections is untitled. A file with zero sections yields no sections and no steps.
            if (document.Sections.Length == 1 && document.Sections.First().IsDefault)
            {
                resultSteps = document.Sections.First().Slides.Select(slide => MapToArticleStep(slide, null, document.RootDir)).ToList();
            }
            else
            {
                foreach (var section in document.Sections)
                {
                    var articleSection = new DocumentArticleSection(Guid.NewGuid(), section.Title);
                    // AddRange enumerates the Select at once, so each step captures the section
                    // created in this pass. The steps of all sections go into one flat list in
                    // section order.
                    resultSteps.AddRange(section.Slides.Select(slide => MapToArticleStep(slide, articleSection, document.RootDir)));
                    resultSections.Add(articleSection);
                }
            }
            
            // The document title doubles as the metadata name, and the version is the article V2
            // constant rather than a value read from the file.
            var metadata = new DocumentMetadata(
                document.OriginalFilePath, document.Options.Title, PdFileType.Article,
                PdFileConstants.Article.V2.Version);

            return new DocumentArticle(document.Options.Title, document.Options.Description, new DocumentAuthor(document.Options.AuthorName), 
                resultSections.ToArray(), resultSteps.ToArray(), metadata, document.RootDir, document.MediaDir);
        }

        private static DocumentArticleStep MapToArticleStep(
            DocumentFile2Slide slide, DocumentArticleSection articleSection, string rootDir)
        {
            DocumentArticleMedia image = null;
            // Slides read without image content carry an image with an empty path, so they end up
            // with no image here. Otherwise the path is taken relative to rootDir, the format is
            // always Png, and Annotations must not be null.
            if (slide.Image != null && string.IsNullOrEmpty(slide.Image.Path) == false)
            {
                image = new DocumentArticleMediaImage(
                    System.IO.Path.Combine(rootDir, slide.Image.Path), ImageFormat.Png,
                    slide.Image.Annotations.Select(a => a.ToMediaDrawing()).ToArray());
            }
            // The section id is null for steps of a flattened default section.
            return new DocumentArticleStep(Guid.NewGuid(), slide.Title, slide.Description,
                                                    image, articleSection != null ? articleSection.Id : (Guid?)null);
        }

        public static DocumentMetadata FromFile(this DocumentFileV2Metadata metadata, string path)
        {
            // Builds the metadata straight from the stored title and version, typed as an article.
            return new DocumentMetadata(path, metadata.Title, PdFileType.Article, metadata.Version);
        }

        public static MediaDrawingBase ToMediaDrawing(this PropertiesGraphicsBase drawing)
        {
            // Each cast makes the compiler choose the typed overload below; a call without the
            // cast would resolve back to this method. The shape types are siblings, so the order
            // of the checks does not change which branch matches.
            if (drawing is PropertiesGraphicsBlur) return ToMediaDrawing((PropertiesGraphicsBlur)drawing);
            if (drawing is PropertiesGraphicsEllipse) return ToMediaDrawing((PropertiesGraphicsEllipse)drawing);
            if (drawing is PropertiesGraphicsImage) return ToMediaDrawing((PropertiesGraphicsImage)drawing);
            if (drawing is PropertiesGraphicsLine) return ToMediaDrawing((PropertiesGraphicsLine)drawing);
            if (drawing is PropertiesGraphicsPolyLine) return ToMediaDrawing((PropertiesGraphicsPolyLine)drawing);
            if (drawing is PropertiesGraphicsRectangle) return ToMediaDrawing((PropertiesGraphicsRectangle)drawing);
            if (drawing is PropertiesGraphicsRoundedRectangle) return ToMediaDrawing((PropertiesGraphicsRoundedRectangle)drawing);
            if (drawing is PropertiesGraphicsSequence) return ToMediaDrawing((PropertiesGraphicsSequence)drawing);
            if (drawing is PropertiesGraphicsText) return ToMediaDrawing((PropertiesGraphicsText)drawing);
            // Any subtype not listed above is rejected.
            throw new InvalidOperationException("Unsupported propertiesGraphics object");
        }

        public static MediaRect GetMediaRect(
            this PropertiesGraphicsRectangleBase drawing)
        {
            // Edges are stored as doubles and truncated toward zero. For example, Left 10.7, Top
            // 5, Right 50.2 and Bottom 25.9 give x 10, y 5, width (int)39.5 = 39 and height
            // (int)20.9 = 20. A Right smaller than Left passes on as a negative width.
            return new MediaRect((int)drawing.Left, (int)drawing.Top, (int)(drawing.Right - drawing.Left), (int)(drawing.Bottom - drawing.Top));
        }

        public static MediaFont GetMediaFont(
            this PropertiesGraphicsRectangleBase drawing)
        {
            // A missing font family falls back to Arial, and the alignment travels as its enum
            // name, for example "Center".
            return new MediaFont(drawing.TextFontSize, drawing.TextFontFamilyName ?? "Arial",
                                 drawing.TextFontStyle, drawing.TextFontWeight, drawing.TextFontStretch,
                                 drawing.TextDecoration, drawing.TextAlignment.ToString(),
                                 drawing.TextColor.ToMedia(), drawing.ShadowStyle.ToMedia());
        }

        public static MediaDashStyle GetDashStyle(this PropertiesGraphicsRectangleBase drawing)
        {
            // A null dash array becomes an empty one, so the media dash style always gets an
            // array.
            return new MediaDashStyle(drawing.OutlineDashes ?? new double[0], drawing.OutlineDashOffest);
        }

        public static MediaDrawingBlur ToMediaDrawing(this PropertiesGraphicsBlur drawing)
        {
            // A blur keeps only its bounds, text and font; its colors and line settings are not
            // carried over.
            return new MediaDrawingBlur(
                Guid.NewGuid(), drawing.GetMediaRect(), drawing.Text, 
                new MediaDrawingBlurParams(drawing.GetMediaFont()));
        }

        public static MediaDrawingEllipse ToMediaDrawing(this PropertiesGraphicsEllipse drawing)
        {
            return new MediaDrawingEllipse(
                Guid.NewGuid(), drawing.GetMediaRect(), drawing.Text,
                new MediaDrawingShapeParams(drawing.GetMediaFont(), drawing.FillColor.ToMedia(),
                                        drawing.OutlineColor.ToMedia(), drawing.LineWidth,
                                        drawing.GetDashStyle(), drawing.ShadowStyle.ToMedia()));
        }

        public static MediaDrawingImage ToMediaDrawing(this PropertiesGraphicsImage drawing)
        {
            // ImageString is Base64 PNG text from PropertiesGraphicsImage; null or malformed text
            // makes the decode throw.
            return new MediaDrawingImage(
                Guid.NewGuid(), Convert.FromBase64String(drawing.ImageString), drawing.GetMediaRect(), new MediaDrawingImageParams());
        }

        public static MediaDrawingLine ToMediaDrawing(this PropertiesGraphicsLine drawing)
        {
            return new MediaDrawingLine(
                Guid.NewGuid(), drawing.Start.ToMedia(), drawing.End.ToMedia(),
                new MediaDrawingLineParams(drawing.ArrowStyle.ToMedia(), 
                                           drawing.ObjectColor.ToMedia(), 
                                           drawing.LineWidth, drawing.DashStyle.ToMedia(), drawing.ShadowStyle.ToMedia()));
        }

        public static MediaDrawingPolyline ToMediaDrawing(this PropertiesGraphicsPolyLine drawing)
        {
            // No dash style is passed for polylines, unlike the rectangle-based shapes.
            return new MediaDrawingPolyline(
                Guid.NewGuid(), drawing.Points.Select(p => p.ToMedia()).ToArray(),
                new MediaDrawingPolylineParams(drawing.ObjectColor.ToMedia(),
                                         drawing.LineWidth, null, drawing.ShadowStyle.ToMedia()));
        }

        public static MediaDrawingRectangle ToMediaDrawing(this PropertiesGraphicsRectangle drawing)
        {
            // The two leading values are 0 here and 7 for rounded rectangles; that pair is the
            // only difference between these two mappings.
            return new MediaDrawingRectangle(
                Guid.NewGuid(), drawing.GetMediaRect(), drawing.Text, 
                new MediaDrawingRectangleParams(0, 0, 
                                                drawing.GetMediaFont(), drawing.FillColor.ToMedia(),
                                        drawing.OutlineColor.ToMedia(), drawing.LineWidth,
                                        drawing.GetDashStyle(), drawing.ShadowStyle.ToMedia()));
        }

        public static MediaDrawingRectangle ToMediaDrawing(this PropertiesGraphicsRoundedRectangle drawing)
        {
            return new MediaDrawingRectangle(
                Guid.NewGuid(), drawing.GetMediaRect(), drawing.Text,
                new MediaDrawingRectangleParams(7, 7, drawing.GetMediaFont(), drawing.FillColor.ToMedia(),
                                        drawing.OutlineColor.ToMedia(), drawing.LineWidth,
                                        drawing.GetDashStyle(), drawing.ShadowStyle.ToMedia()));
        }

        public static MediaDrawingSequence ToMediaDrawing(this PropertiesGraphicsSequence drawing)
        {
            // The sequence number is carried over unchanged, together with the start and end
            // points.
            return new MediaDrawingSequence(Guid.NewGuid(), drawing.SequenceId,
                drawing.Start.ToMedia(), drawing.End.ToMedia(),
                new MediaDrawingSequenceParams(drawing.ObjectColor.ToMedia(),
                                               drawing.LineWidth, null, drawing.ShadowStyle.ToMedia()));
        }

        public static MediaDrawingText ToMediaDrawing(this PropertiesGraphicsText drawing)
        {
            // Text boxes use the same shape parameters as ellipses; only FillColor and
            // OutlineColor are read here, not the ObjectColor alias.
            return new MediaDrawingText(Guid.NewGuid(), 
                drawing.GetMediaRect(), drawing.Text,
                new MediaDrawingShapeParams(drawing.GetMediaFont(), drawing.FillColor.ToMedia(),
                                        drawing.OutlineColor.ToMedia(), drawing.LineWidth,
                                        drawing.GetDashStyle(), drawing.ShadowStyle.ToMedia()));
        }
    }
}
