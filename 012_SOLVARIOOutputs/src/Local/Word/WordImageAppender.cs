/*
 * Embeds a picture file into a Word package and builds the inline drawing that shows it. Process
 * adds the file as an image part of the main document part and scales the given size to fit the
 * constructor's maximum with CalculateSizes. It then multiplies by 12700 for the Extent values and
 * builds a Drawing that refers to the image part by relationship id. The drawing is returned
 * unplaced, so the caller puts it into a run of the same document whose package holds the image.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Drawing;
using DocumentFormat.OpenXml.Drawing.Pictures;
using DocumentFormat.OpenXml.Drawing.Wordprocessing;
using DocumentFormat.OpenXml.Packaging;
using System;
using System.IO;
using WordDocument = DocumentFormat.OpenXml.Wordprocessing;

namespace SOLVARIO.Outputs.Local.Word
{
    public class WordImageAppender
    {
        private const long OnePixel = 12700L;

        private DocumentFormat.OpenXml.Packaging.WordprocessingDocument _document;
        /// <summary>
        /// Box that every image is scaled into, in the same units as the sizes passed to Process.
        /// </summary>
        private System.Drawing.SizeF _maxImageSize;

        public WordImageAppender(DocumentFormat.OpenXml.Packaging.WordprocessingDocument document, System.Drawing.SizeF maxImageSize)
        {
            this._document = document;
            this._maxImageSize = maxImageSize;
        }

        public OpenXmlElement Process(string imagePath, System.Drawing.SizeF imageSize)
        {
            // The image part is added first because the drawing's Blip must embed its relationship
            // id.
            var relIdStr = InsertPictureToDocumentPackage(imagePath);
            System.Drawing.SizeF toApply;
            CalculateSizes(imageSize, _maxImageSize, out toApply);
            // After multiplication, any fraction is dropped by the cast to long.
            var width = (long)(toApply.Width * 12700);
            var height = (long)(toApply.Height * 12700);
            return this.AddImageToBody(relIdStr, width, height);
        }

        /// <summary>
        /// Shrinks the size to fit maxDesired while keeping its aspect ratio, and never enlarges
        /// it; width is fitted first, then height. For example, 1200x900 in 600x800 gives 600x450,
        /// and 400x1000 in 600x500 stays 400x1000 after the width step, then becomes 200x500.
        /// </summary>
        public static void CalculateSizes(System.Drawing.SizeF real, System.Drawing.SizeF maxDesired, out System.Drawing.SizeF toApply)
        {
            toApply = new System.Drawing.SizeF(0, 0);

            if (real.Width > maxDesired.Width)
            {
                double relation = real.Width / maxDesired.Width;
                // Scaled values are truncated to whole numbers by the int casts, while an unscaled
                // size keeps its fractions.
                toApply.Width = (int)maxDesired.Width;
                toApply.Height = (int)(real.Height / relation);
            }
            else
            {
                toApply.Width = real.Width;
                toApply.Height = real.Height;
            }

            // The height is checked after the width step, so a size that is both too wide and too
            // tall ends within both limits: 1200x1800 in 600x500 becomes 600x900, then 333x500.
            if (toApply.Height > maxDesired.Height)
            {
                double relation = toApply.Height / maxDesired.Height;

                toApply.Height = (int)maxDesired.Height;
                toApply.Width = (int)(toApply.Width / relation);
            }
        }

        private string InsertPictureToDocumentPackage(string fileName)
        {
            MainDocumentPart mainPart = _document.MainDocumentPart;

            // The part is registered as PNG whatever format the file has.
            ImagePart imagePart = _document.MainDocumentPart.AddImagePart(ImagePartType.Png);

            // The file is opened read-only and other readers are allowed; FeedData copies its
            // bytes into the part before the stream closes.
            using (FileStream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                imagePart.FeedData(stream);
            }

            // The id names the relationship from the main document part to the image, and the
            // Blip's Embed must match it.
            return mainPart.GetIdOfPart(imagePart);
        }

        /// <summary>
        /// Builds an inline picture whose Extent and shape Extents both get the same width and
        /// height, so layout size and drawn size agree. Offsets and effect extents are zero, and
        /// the frame locks the aspect ratio.
        /// </summary>
        private OpenXmlElement AddImageToBody(string relationshipId, long width, long height)
        {
            return
                new WordDocument.Drawing(
                     new DocumentFormat.OpenXml.Drawing.Wordprocessing.Inline(
                         new DocumentFormat.OpenXml.Drawing.Wordprocessing.Extent()
                         {
                             Cx = width,
                             Cy = height
                         },
                         new DocumentFormat.OpenXml.Drawing.Wordprocessing.EffectExtent()
                         {
                             LeftEdge = 0L,
                             TopEdge = 0L,
                             RightEdge = 0L,
                             BottomEdge = 0L
                         },
                         new DocumentFormat.OpenXml.Drawing.Wordprocessing.DocProperties()
                         {
                             Id = 1U,
                             Name = relationshipId
                         },
                         new DocumentFormat.OpenXml.Drawing.Wordprocessing.NonVisualGraphicFrameDrawingProperties(
                             new DocumentFormat.OpenXml.Drawing.GraphicFrameLocks()
                             {
                                 NoChangeAspect = true
                             }),
                         new DocumentFormat.OpenXml.Drawing.Graphic(
                             new DocumentFormat.OpenXml.Drawing.GraphicData(
                                 new DocumentFormat.OpenXml.Drawing.Pictures.Picture(
                                     new DocumentFormat.OpenXml.Drawing.Pictures.NonVisualPictureProperties(
                                         new DocumentFormat.OpenXml.Drawing.Pictures.NonVisualDrawingProperties()
                                         {
                                             Id = 0U,
                                             Name = "New Bitmap Image.jpg"
                                         },
                                         new DocumentFormat.OpenXml.Drawing.Pictures.NonVisualPictureDrawingProperties()),
                                     new DocumentFormat.OpenXml.Drawing.Pictures.BlipFill(
                                         new DocumentFormat.OpenXml.Drawing.Blip(
                                             new DocumentFormat.OpenXml.Drawing.BlipExtensionList(
                                                 new DocumentFormat.OpenXml.Drawing.BlipExtension()
                                                 {
                                                     Uri="{28A0092B-C50C-407E-A947-70E740481C1C}"
                                                 })
                                         )
                                         {
                                             // Embed links the bitmap fill to the image part added
                                             // by InsertPictureToDocumentPackage.
                                             Embed = relationshipId,
                                             CompressionState = DocumentFormat.OpenXml.Drawing.BlipCompressionValues.Print
                                         },
                                         new DocumentFormat.OpenXml.Drawing.Stretch(
                                               new DocumentFormat.OpenXml.Drawing.FillRectangle())
                                     ),
                                     new DocumentFormat.OpenXml.Drawing.Pictures.ShapeProperties(
                                         new DocumentFormat.OpenXml.Drawing.Transform2D(
                                             new DocumentFormat.OpenXml.Drawing.Offset()
                                             {
                                                 X = 0L,
                                                 Y = 0L
                                             },
                                             new DocumentFormat.OpenXml.Drawing.Extents()
                                             {
                                                 Cx = width,
                                                 Cy = height
                                             }),
                                         new DocumentFormat.OpenXml.Drawing.PresetGeometry(
                                             new DocumentFormat.OpenXml.Drawing.AdjustValueList())
                                         {
                                             Preset = DocumentFormat.OpenXml.Drawing.ShapeTypeValues.Rectangle
                                         }))
                                 )
                             {
                                 // This URI marks the graphic data as a DrawingML picture,
                                 // matching its Picture child.
                                 Uri = "http://schemas.openxmlformats.org/drawingml/2006/picture"
                             }
                         )
                     )
                     {
                         // Zero distances leave no extra gap between the picture and the
                         // surrounding text.
                         DistanceFromTop = 0U,
                         DistanceFromBottom = 0U,
                         DistanceFromLeft = 0U,
                         DistanceFromRight = 0U,
                         EditId = "50D07946"
                     }
                );

        }
    }
}
