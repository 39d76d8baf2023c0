/*
 * Extension methods that convert drawings between the WPF-side UIMedia* classes and the Media*
 * model types, in both directions. The two untyped entry points test the runtime type and forward
 * to a typed overload, and each typed overload copies the Id, geometry, text and style parameters.
 * Smaller helpers convert colors, fonts, dash styles, points, rectangles, sizes and enums.
 * Geometry is cast to int on the way to the model, so a round trip drops fractions;
 * UIMediaDrawing.Clone depends on this pair. Shadow and arrow enums are converted by numeric cast,
 * so each pair must keep matching underlying values.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;
using SOLVARIO.Capturing;
using SOLVARIO.Common.Data;

namespace SOLVARIO.UI.Data
{
    /// <summary>
    /// Provides serialization/deserialization services for UIMediaDrawing entities
    /// </summary>
    public static class UIMediaTransformer
    {
        /// <summary>
        /// Converts UIMediaDrawing to MediaDrawingBase
        /// </summary>
        /// <param name="drawing"></param>
        /// <returns></returns>
        public static MediaDrawingBase ToMediaDrawing(this UIMediaDrawing drawing)
        {
            // Tests run in order and the first match returns. Each cast call binds at compile time
            // to the more specific typed overload below, not back to this method. A null drawing
            // fails every test and reaches the final throw.
            if (drawing is UIMediaDrawingRectangle)
                return (drawing as UIMediaDrawingRectangle).ToMediaDrawing();
            if (drawing is UIMediaDrawingSequence)
                return (drawing as UIMediaDrawingSequence).ToMediaDrawing();
            if (drawing is UIMediaDrawingText)
                return (drawing as UIMediaDrawingText).ToMediaDrawing();
            if (drawing is UIMediaDrawingPolyline)
                return (drawing as UIMediaDrawingPolyline).ToMediaDrawing();
            if (drawing is UIMediaDrawingLine)
                return (drawing as UIMediaDrawingLine).ToMediaDrawing();
            if (drawing is UIMediaDrawingEllipse)
                return (drawing as UIMediaDrawingEllipse).ToMediaDrawing();
            if (drawing is UIMediaDrawingBlur)
                return (drawing as UIMediaDrawingBlur).ToMediaDrawing();
            if (drawing is UIMediaDrawingImage)
                return (drawing as UIMediaDrawingImage).ToMediaDrawing();
            // The selection rectangle has no model counterpart and gets its own exception; any
            // other unlisted type throws InvalidOperationException.
            if (drawing is UIMediaDrawingSelectionRectangle)
                throw new InvalidOleVariantTypeException("SelectionRectangle d is not supported");
            throw new InvalidOperationException("Unsupported d type");
        }

        /// <summary>
        /// Converts MediaDrawingBase to UIMediaDrawing
        /// </summary>
        /// <param name="drawing"></param>
        /// <returns></returns>
        public static UIMediaDrawing ToUIMediaDrawing(this MediaDrawingBase drawing)
        {
            // Same dispatch in reverse, with no selection case; null input fails every is test and
            // throws InvalidOperationException.
            if (drawing is MediaDrawingRectangle)
                return (drawing as MediaDrawingRectangle).ToUIMediaDrawing();
            if (drawing is MediaDrawingSequence)
                return (drawing as MediaDrawingSequence).ToUIMediaDrawing();
            if (drawing is MediaDrawingText)
                return (drawing as MediaDrawingText).ToUIMediaDrawing();
            if (drawing is MediaDrawingPolyline)
                return (drawing as MediaDrawingPolyline).ToUIMediaDrawing();
            if (drawing is MediaDrawingLine)
                return (drawing as MediaDrawingLine).ToUIMediaDrawing();
            if (drawing is MediaDrawingEllipse)
                return (drawing as MediaDrawingEllipse).ToUIMediaDrawing();
            if (drawing is MediaDrawingBlur)
                return (drawing as MediaDrawingBlur).ToUIMediaDrawing();
            if (drawing is MediaDrawingImage)
                return (drawing as MediaDrawingImage).ToUIMediaDrawing();
            throw new InvalidOperationException("Unsupported d type");
        }

        /// <summary>
        /// Converts UIMediaDrawingRectangle to MediaDrawingRectangle
        /// </summary>
        /// <param name="drawing"></param>
        /// <returns></returns>
        public static MediaDrawingRectangle ToMediaDrawing(this UIMediaDrawingRectangle drawing)
        {
            // Rectangle position and size are truncated to whole numbers. Corner radii, font and
            // styling go into a separate parameter object.
            return new MediaDrawingRectangle(
                drawing.Id,
                drawing.Rectangle.ToMedia(),
                drawing.Text,
                new MediaDrawingRectangleParams(
                    drawing.RadiusX,
                    drawing.RadiusY,
                    drawing.Font.ToMedia(),
                    drawing.Fill.ToMedia(),
                    drawing.Stroke.ToMedia(),
                    drawing.StrokeThickness,
                    drawing.StrokeDash.ToMedia(),
                    drawing.EffectShadow.ToMedia()
                    )
                );
        }

        /// <summary>
        /// Converts MediaDrawingRectangle to UIMediaDrawingRectangle
        /// </summary>
        /// <param name="drawing"></param>
        /// <returns></returns>
        public static UIMediaDrawingRectangle ToUIMediaDrawing(this MediaDrawingRectangle drawing)
        {
            // The UI constructor takes text before font and the rectangle after it, which is a
            // different order from the model. A null model font becomes UIMediaFont.Default, and a
            // null dash style stays null.
            return new UIMediaDrawingRectangle(
                drawing.Id,
                drawing.Text,
                drawing.Params.Font.ToUIMedia(),
                drawing.Rect.ToUIMedia(),
                drawing.Params.Fill.ToUIMedia(),
                drawing.Params.Stroke.ToUIMedia(),
                drawing.Params.StrokeThickness,
                drawing.Params.StrokeDash.ToUIMedia(),
                drawing.Params.EffectShadow.ToUIMedia(),
                drawing.Params.RadiusX,
                drawing.Params.RadiusY
                );
        }

        /// <summary>
        /// Converts UIMediaDrawingSequence to MediaDrawingSequence
        /// </summary>
        /// <param name="drawing"></param>
        /// <returns></returns>
        public static MediaDrawingSequence ToMediaDrawing(this UIMediaDrawingSequence drawing)
        {
            // Start and End are truncated to whole numbers; SequenceId is carried across unchanged
            // alongside the drawing Id.
            return new MediaDrawingSequence(
                drawing.Id,
                drawing.SequenceId,
                drawing.Start.ToMedia(),
                drawing.End.ToMedia(),
                new MediaDrawingSequenceParams(
                    drawing.Stroke.ToMedia(),
                    drawing.StrokeThickness,
                    drawing.StrokeDash.ToMedia(),
                    drawing.EffectShadow.ToMedia()
                    )
                );
        }

        /// <summary>
        /// Converts MediaDrawingSequence to UIMediaDrawingSequence
        /// </summary>
        /// <param name="drawing"></param>
        /// <returns></returns>
        public static UIMediaDrawingSequence ToUIMediaDrawing(this MediaDrawingSequence drawing)
        {
            // The UI constructor takes styling first, then the two points, with SequenceId last.
            return new UIMediaDrawingSequence(
                drawing.Id,
                drawing.Params.Stroke.ToUIMedia(),
                drawing.Params.StrokeThickness,
                drawing.Params.StrokeDash.ToUIMedia(),
                drawing.Params.EffectShadow.ToUIMedia(),
                drawing.Start.ToUIMedia(),
                drawing.End.ToUIMedia(),
                drawing.SequenceId
                );
        }

        /// <summary>
        /// Converts UIMediaDrawingText to MediaDrawingText
        /// </summary>
        /// <param name="drawing"></param>
        /// <returns></returns>
        public static MediaDrawingText ToMediaDrawing(this UIMediaDrawingText drawing)
        {
            // Text drawings use the shared shape parameter set, the same one ellipses use, so they
            // have no corner radii.
            return new MediaDrawingText(
                drawing.Id,
                drawing.Rectangle.ToMedia(),
                drawing.Text,
                new MediaDrawingShapeParams(
                    drawing.Font.ToMedia(),
                    drawing.Fill.ToMedia(),
                    drawing.Stroke.ToMedia(),
                    drawing.StrokeThickness,
                    drawing.StrokeDash.ToMedia(),
                    drawing.EffectShadow.ToMedia()
                    )
                );
        }

        /// <summary>
        /// Converts MediaDrawingText to UIMediaDrawingText
        /// </summary>
        /// <param name="drawing"></param>
        /// <returns></returns>
        public static UIMediaDrawingText ToUIMediaDrawing(this MediaDrawingText drawing)
        {
            // Mirrors the ellipse conversion argument for argument, only with a different target
            // class.
            return new UIMediaDrawingText(
                drawing.Id,
                drawing.Text,
                drawing.Params.Font.ToUIMedia(),
                drawing.Rect.ToUIMedia(),
                drawing.Params.Fill.ToUIMedia(),
                drawing.Params.Stroke.ToUIMedia(),
                drawing.Params.StrokeThickness,
                drawing.Params.StrokeDash.ToUIMedia(),
                drawing.Params.EffectShadow.ToUIMedia()
                );
        }

        /// <summary>
        /// Converts UIMediaDrawingLine to MediaDrawingLine
        /// </summary>
        /// <param name="drawing"></param>
        /// <returns></returns>
        public static MediaDrawingLine ToMediaDrawing(this UIMediaDrawingLine drawing)
        {
            // The arrow enum is converted by numeric cast through ToMedia.
            return new MediaDrawingLine(
                drawing.Id,
                drawing.Start.ToMedia(),
                drawing.End.ToMedia(),
                new MediaDrawingLineParams(
                    drawing.ArrowType.ToMedia(),
                    drawing.Stroke.ToMedia(),
                    drawing.StrokeThickness,
                    drawing.StrokeDash.ToMedia(),
                    drawing.EffectShadow.ToMedia()));
        }

        /// <summary>
        /// Converts MediaDrawingLine to UIMediaDrawingLine
        /// </summary>
        /// <param name="drawing"></param>
        /// <returns></returns>
        public static UIMediaDrawingLine ToUIMediaDrawing(this MediaDrawingLine drawing)
        {
            // The model stores the arrow as ArrowStyle while the UI side uses ArrowType; both go
            // through the numeric enum casts.
            return new UIMediaDrawingLine(
                drawing.Id,
                drawing.Params.Stroke.ToUIMedia(),
                drawing.Params.StrokeThickness,
                drawing.Params.StrokeDash.ToUIMedia(),
                drawing.Params.EffectShadow.ToUIMedia(),
                drawing.Params.ArrowStyle.ToUIMedia(),
                drawing.Start.ToUIMedia(),
                drawing.End.ToUIMedia()
                );
        }

        /// <summary>
        /// Converts UIMediaDrawingPolyline to MediaDrawingPolyline
        /// </summary>
        /// <param name="drawing"></param>
        /// <returns></returns>
        public static MediaDrawingPolyline ToMediaDrawing(this UIMediaDrawingPolyline drawing)
        {
            // Each point is truncated to whole numbers, and ToArray takes a snapshot of the
            // polyline's points at the time of the call.
            return new MediaDrawingPolyline(
                drawing.Id,
                drawing.GetPoints().Select(p => p.ToMedia()).ToArray(),
                new MediaDrawingPolylineParams(
                    drawing.Stroke.ToMedia(),
                    drawing.StrokeThickness,
                    drawing.StrokeDash.ToMedia(),
                    drawing.EffectShadow.ToMedia()
                    )
                );
        }

        /// <summary>
        /// Converts MediaDrawingPolyline to UIMediaDrawingPolyline
        /// </summary>
        /// <param name="drawing"></param>
        /// <returns></returns>
        public static UIMediaDrawingPolyline ToUIMediaDrawing(this MediaDrawingPolyline drawing)
        {
            // Points are converted one by one into a new array, so the drawing does not share the
            // model's point collection.
            return new UIMediaDrawingPolyline(drawing.Id,
                                              drawing.Points.Select(p => p.ToUIMedia()).ToArray(),
                                              drawing.Params.Stroke.ToUIMedia(),
                                              drawing.Params.StrokeThickness,
                                              drawing.Params.StrokeDash.ToUIMedia(),
                                              drawing.Params.EffectShadow.ToUIMedia()
                                              );
        }

        /// <summary>
        /// Converts UIMediaDrawingEllipse to MediaDrawingEllipse
        /// </summary>
        /// <param name="drawing"></param>
        /// <returns></returns>
        public static MediaDrawingEllipse ToMediaDrawing(this UIMediaDrawingEllipse drawing)
        {
            // Position and size are truncated; text, font and styling are copied as for
            // rectangles, without radii.
            return new MediaDrawingEllipse(
                drawing.Id,
                drawing.Rectangle.ToMedia(),
                drawing.Text,
                new MediaDrawingShapeParams(
                    drawing.Font.ToMedia(),
                    drawing.Fill.ToMedia(),
                    drawing.Stroke.ToMedia(),
                    drawing.StrokeThickness,
                    drawing.StrokeDash.ToMedia(),
                    drawing.EffectShadow.ToMedia()
                    )
                );
        }

        /// <summary>
        /// Converts MediaDrawingEllipse to UIMediaDrawingEllipse
        /// </summary>
        /// <param name="drawing"></param>
        /// <returns></returns>
        public static UIMediaDrawingEllipse ToUIMediaDrawing(this MediaDrawingEllipse drawing)
        {
            // Argument order matches the text conversion: Id, text, font, rectangle, then styling.
            return new UIMediaDrawingEllipse(
                drawing.Id,
                drawing.Text,
                drawing.Params.Font.ToUIMedia(),
                drawing.Rect.ToUIMedia(),
                drawing.Params.Fill.ToUIMedia(),
                drawing.Params.Stroke.ToUIMedia(),
                drawing.Params.StrokeThickness,
                drawing.Params.StrokeDash.ToUIMedia(),
                drawing.Params.EffectShadow.ToUIMedia()
                );
        }

        /// <summary>
        /// Converts UIMediaDrawingBlur to MediaDrawingBlur
        /// </summary>
        /// <param name="drawing"></param>
        /// <returns></returns>
        public static MediaDrawingBlur ToMediaDrawing(this UIMediaDrawingBlur drawing)
        {
            // Only the rectangle, text and font are stored. ImageSource is not carried, so a blur
            // rebuilt from this, including one made by Clone, draws no blur until ImageSource is
            // assigned again.
            return new MediaDrawingBlur(drawing.Id, drawing.Rectangle.ToMedia(), drawing.Text,
                                        new MediaDrawingBlurParams(drawing.Font.ToMedia()));
        }

        /// <summary>
        /// Converts MediaDrawingBlur to UIMediaDrawingBlur
        /// </summary>
        /// <param name="drawing"></param>
        /// <returns></returns>
        public static UIMediaDrawingBlur ToUIMediaDrawing(this MediaDrawingBlur drawing)
        {
            // The UIMediaDrawingBlur constructor itself supplies the transparent fill and stroke
            // and the empty shadow, so the model needs no styling fields.
            return new UIMediaDrawingBlur(drawing.Id,
                                          drawing.Text, drawing.Params.Font.ToUIMedia(),
                                          drawing.Rect.ToUIMedia());
        }

        /// <summary>
        /// Converts UIMediaDrawingImage to MediaDrawingImage
        /// </summary>
        /// <param name="drawing"></param>
        /// <returns></returns>
        public static MediaDrawingImage ToMediaDrawing(this UIMediaDrawingImage drawing)
        {
            // The bitmap is stored as bytes produced by ToBytes; the image parameters object is
            // created empty.
            return new MediaDrawingImage(drawing.Id, drawing.BitmapSource.ToBytes(),
                                         drawing.Rectangle.ToMedia(),
                                         new MediaDrawingImageParams());
        }

        /// <summary>
        /// Converts MediaDrawingImage to UIMediaDrawingImage
        /// </summary>
        /// <param name="drawing"></param>
        /// <returns></returns>
        public static UIMediaDrawingImage ToUIMediaDrawing(this MediaDrawingImage drawing)
        {
            // The stored bytes are turned back into a bitmap through ToBitmapSource.
            return new UIMediaDrawingImage(drawing.Id, drawing.Rect.ToUIMedia(),
                                           drawing.ImageSource.ToBitmapSource());
        }

        /// <summary>
        /// Converts Color to MediaColor
        /// </summary>
        /// <param name="color"></param>
        /// <returns></returns>
        public static MediaColor ToMedia(this Color color)
        {
            // MediaColor takes R, G, B, A while Color.FromArgb below takes A, R, G, B; for
            // example, half-transparent red (A 128, R 255) goes in as (255, 0, 0, 128).
            return new MediaColor(color.R, color.G, color.B, color.A);
        }

        /// <summary>
        /// Converts MediaColor to Color
        /// </summary>
        /// <param name="mediaColor"></param>
        /// <returns></returns>
        public static Color ToUIMedia(this MediaColor mediaColor)
        {
            // The cast to object makes this a reference null check that ignores any equality
            // operator MediaColor may define; a missing color becomes Transparent.
            return (object)mediaColor == null
                       ? Colors.Transparent
                       : Color.FromArgb(mediaColor.A, mediaColor.R, mediaColor.G, mediaColor.B);
        }

        public static MediaShadowType ToMedia(this UIMediaShadowType shadow)
        {
            // Cast by numeric value; member names are never compared.
            return (MediaShadowType)shadow;
        }

        public static UIMediaShadowType ToUIMedia(this MediaShadowType shadow)
        {
            return (UIMediaShadowType)shadow;
        }


        /// <summary>
        /// Converts UIMediaFont to MediaFont
        /// </summary>
        /// <param name="font"></param>
        /// <returns></returns>
        public static MediaFont ToMedia(this UIMediaFont font)
        {
            // A null font stays null here, while the reverse direction turns null into
            // UIMediaFont.Default, so a null font does not survive a round trip. Style, weight and
            // stretch become strings through FontConversions, and alignment becomes its enum name,
            // such as "Center".
            if (font == null) return null;
            return new MediaFont(font.Size, font.FontFamily,
                                 FontConversions.ToString(font.Style),
                                 FontConversions.ToString(font.Weight),
                                 FontConversions.ToString(font.Stretch),
                                 font.TextDecorations, font.TextAlignment.ToString(),
                                 font.Color.ToMedia(), font.EffectShadow.ToMedia());
        }

        /// <summary>
        /// Converts MediaFont to UIMediaFont
        /// </summary>
        /// <param name="font"></param>
        /// <returns></returns>
        public static UIMediaFont ToUIMedia(this MediaFont font)
        {
            // Enum.Parse ignores case, so "center" and "Center" both give TextAlignment.Center; a
            // null or unknown alignment name throws.
            if (font == null) return UIMediaFont.Default;
            return new UIMediaFont(font.Size, font.FontFamily,
                                   FontConversions.ToFontStyle(font.Style),
                                   FontConversions.ToFontWeight(font.Weight),
                                   FontConversions.ToFontStretch(font.Stretch),
                                   font.TextDecoration,
                                   (TextAlignment) Enum.Parse(typeof (TextAlignment), font.TextAlignment, true),
                                   font.Color.ToUIMedia(), font.EffectShadow.ToUIMedia());
        }

        /// <summary>
        /// Converts UIMediaDashStyle to MediaDashStyle
        /// </summary>
        /// <param name="dashStyle"></param>
        /// <returns></returns>
        public static MediaDashStyle ToMedia(this UIMediaDashStyle dashStyle)
        {
            // Null stays null; ToArray copies the dash values into a new array for the model.
            if (dashStyle == null) return null;
            return new MediaDashStyle(dashStyle.Dashes.ToArray(), dashStyle.Offset);
        }

        /// <summary>
        /// Converts MediaDashStyle to UIMediaDashStyle
        /// </summary>
        /// <param name="dashStyle"></param>
        /// <returns></returns>
        public static UIMediaDashStyle ToUIMedia(this MediaDashStyle dashStyle)
        {
            // Null stays null; dashes and offset are passed straight to the UI constructor.
            if (dashStyle == null) return null;
            return new UIMediaDashStyle(dashStyle.Dashes, dashStyle.Offset);
        }

        /// <summary>
        /// Converts DashStyle to UIMediaDashStyle
        /// </summary>
        /// <param name="dashStyle"></param>
        /// <returns></returns>
        public static UIMediaDashStyle ToUIMedia(this DashStyle dashStyle)
        {
            // Converts a WPF DashStyle, copying its dash collection into an array; null stays
            // null.
            if (dashStyle == null) return null;
            return new UIMediaDashStyle(dashStyle.Dashes.ToArray(), dashStyle.Offset);
        }

        /// <summary>
        /// Converts UIMediaDashStyle to DashStyle
        /// </summary>
        /// <param name="dashStyle"></param>
        /// <returns></returns>
        public static DashStyle ToUI(this UIMediaDashStyle dashStyle)
        {
            // A missing dash style yields DashStyles.Solid, so a null dash style produces solid
            // lines instead of failing.
            if (dashStyle == null)
                return DashStyles.Solid;
            return new DashStyle(dashStyle.Dashes, dashStyle.Offset);
        }

        /// <summary>
        /// Converts Point to MediaPoint
        /// </summary>
        /// <param name="point"></param>
        /// <returns></returns>
        public static MediaPoint ToMedia(this Point point)
        {
            // Casting to int truncates toward zero: (10.9, -3.7) becomes (10, -3).
            return new MediaPoint((int) point.X, (int) point.Y);
        }

        /// <summary>
        /// Converts MediaPoint to Point
        /// </summary>
        /// <param name="point"></param>
        /// <returns></returns>
        public static Point ToUIMedia(this MediaPoint point)
        {
            // Whole-number coordinates come back exactly, so only the first conversion loses
            // precision.
            return new Point(point.X, point.Y);
        }

        /// <summary>
        /// Converts UIMediaArrowType to MediaArrowType
        /// </summary>
        /// <param name="arrow"></param>
        /// <returns></returns>
        public static MediaArrowType ToMedia(this UIMediaArrowType arrow)
        {
            // Cast by numeric value, like the shadow conversion.
            return (MediaArrowType)arrow;
        }
        /// <summary>
        /// Converts MediaArrowType to UIMediaArrowType
        /// </summary>
        /// <param name="arrow"></param>
        /// <returns></returns>
        public static UIMediaArrowType ToUIMedia(this MediaArrowType arrow)
        {
            // The reverse cast needs the same numeric agreement between the two arrow enums.
            return (UIMediaArrowType)arrow;
        }

        /// <summary>
        /// Converts Rect to MediaRect
        /// </summary>
        /// <param name="rect"></param>
        /// <returns></returns>
        public static MediaRect ToMedia(this Rect rect)
        {
            // Each field is truncated on its own: X 10.6 and Width 20.6 become 10 and 20, so the
            // right edge moves from 31.2 to 30.
            return new MediaRect((int) rect.X, (int) rect.Y, (int) rect.Width, (int) rect.Height);
        }

        /// <summary>
        /// Converts MediaRect to Rect
        /// </summary>
        /// <param name="rect"></param>
        /// <returns></returns>
        public static Rect ToUIMedia(this MediaRect rect)
        {
            // Integer fields convert exactly into the double-based Rect.
            return new Rect(rect.X, rect.Y, rect.Width, rect.Height);
        }

        /// <summary>
        /// Converts MediaSize to Size
        /// </summary>
        /// <param name="size"></param>
        /// <returns></returns>
        public static Size ToUIMedia(this MediaSize size)
        {
            // Width and height convert exactly into the double-based Size.
            return new Size(size.Width, size.Height);
        }

        /// <summary>
        /// Converts Size to MediaSize
        /// </summary>
        /// <param name="size"></param>
        /// <returns></returns>
        public static MediaSize ToMedia(this Size size)
        {
            // Both dimensions are truncated, so a size of 99.9 by 0.5 becomes 99 by 0.
            return new MediaSize((int) size.Width, (int) size.Height);
        }
    }
}
