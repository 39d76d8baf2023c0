/*
 * Defines the XML form of the drawings stored on article media. The abstract base carries
 * XmlInclude for each concrete drawing so that a FileV3MediaDrawingBase array can be written and
 * read back; XmlType gives the short name used as the xsi:type value. Ellipse, rectangle and text
 * share text, font, rectangle, fill, stroke and shadow through FileV3MediaDrawingShape. Line,
 * polyline and sequence build on FileV3MediaDrawingLineBase and add their points, and blur stands
 * alone with text, font and a rectangle. Each concrete type defined here has a public
 * parameterless constructor for the serializer and a full constructor for code.
 */
using System;
using System.Xml.Serialization;

namespace SOLVARIO.Common.FileSystem.Data
{
    /// <summary>
    /// Dropping a type from these XmlInclude attributes makes XmlSerializer throw
    /// InvalidOperationException when it meets that type through the base, and makes stored files
    /// naming it unreadable.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(FileV3MediaDrawingBlur))]
    [XmlInclude(typeof(FileV3MediaDrawingEllipse))]
    [XmlInclude(typeof(FileV3MediaDrawingImage))]
    [XmlInclude(typeof(FileV3MediaDrawingLine))]
    [XmlInclude(typeof(FileV3MediaDrawingPolyline))]
    [XmlInclude(typeof(FileV3MediaDrawingRectangle))]
    [XmlInclude(typeof(FileV3MediaDrawingSequence))]
    [XmlInclude(typeof(FileV3MediaDrawingText))]
    public abstract class FileV3MediaDrawingBase
    {
        /// <summary>
        /// Protected, because the serializer never creates the abstract base; it builds the
        /// concrete type named by xsi:type.
        /// </summary>
        protected FileV3MediaDrawingBase() { }
    }

    /// <summary>
    /// Not a shape subclass: it keeps only text, font and rectangle, with no fill or stroke, yet it
    /// uses the same XML names for these as the shapes do.
    /// </summary>
    [Serializable]
    [XmlType("blur")]
    public class FileV3MediaDrawingBlur : FileV3MediaDrawingBase
    {
        #region Constructors (2)

        /// <summary>
        /// Required by XmlSerializer, which creates the object empty and then sets each public
        /// property.
        /// </summary>
        public FileV3MediaDrawingBlur()
        { }

        public FileV3MediaDrawingBlur(string text, FileV3MediaFont font, FileMediaRect rect)
        {
            Text = text;
            Font = font;
            Rect = rect;
        }

        #endregion Constructors

        #region Properties (3)

        /// <summary>
        /// An attribute, so a null Text is left out of the XML and reads back as null.
        /// </summary>
        [XmlAttribute("text")]
        public string Text { get; set; }

        [XmlElement("font")]
        public FileV3MediaFont Font { get; set; }

        [XmlElement("rect")]
        public FileMediaRect Rect { get; set; }

        #endregion Properties
    }

    /// <summary>
    /// Adds nothing to the shape base; only its XmlType name sets it apart in the file, so that
    /// name must stay stable for stored documents to load.
    /// </summary>
    [Serializable]
    [XmlType("ellipse")]
    public class FileV3MediaDrawingEllipse : FileV3MediaDrawingShape
    {
        #region Constructors (2)

        public FileV3MediaDrawingEllipse()
        { }

        public FileV3MediaDrawingEllipse(
            string text,
            FileV3MediaFont font,
            FileMediaRect rect,
            FileMediaColor fill,
            FileMediaColor stroke,
            double strokeThickness,
            FIleV3MediaShadowType effectShadow,
            FileMediaDash strokeDash)
            : base(text, font, rect, fill, stroke, strokeThickness, effectShadow, strokeDash)
        {
        }

        #endregion Constructors
    }

    [Serializable]
    [XmlType("line")]
    public class FileV3MediaDrawingLine : FileV3MediaDrawingLineBase
    {
        #region Constructors (2)

        public FileV3MediaDrawingLine() { }

        /// <summary>
        /// The points come first; thickness, stroke, shadow and dash then go to the base in that
        /// order, and the arrow style comes last.
        /// </summary>
        public FileV3MediaDrawingLine(
            FileMediaPoint start,
            FileMediaPoint end,
            double strokeThickness,
            FileMediaColor stroke,
            FIleV3MediaShadowType effectShadow,
            FileMediaDash strokeDash,
            FileV3MediaArrowType arrowStyle)
            : base(strokeThickness, stroke, effectShadow, strokeDash)
        {
            Start = start;
            End = end;
            ArrowStyle = arrowStyle;
        }

        #endregion Constructors

        #region Properties (3)

        [XmlElement("start")]
        public FileMediaPoint Start { get; set; }

        [XmlElement("end")]
        public FileMediaPoint End { get; set; }

        /// <summary>
        /// Enum attribute written by member name; a name that FileV3MediaArrowType does not define
        /// makes deserialization throw.
        /// </summary>
        [XmlAttribute("arrow")]
        public FileV3MediaArrowType ArrowStyle { get; set; }

        #endregion Properties
    }

    [Serializable]
    [XmlType("polyline")]
    public class FileV3MediaDrawingPolyline : FileV3MediaDrawingLineBase
    {
        #region Constructors (2)

        public FileV3MediaDrawingPolyline()
        { }

        public FileV3MediaDrawingPolyline(
            FileMediaPoint[] points,
            double strokeThickness,
            FileMediaColor stroke,
            FIleV3MediaShadowType effectShadow,
            FileMediaDash strokeDash)
            : base(strokeThickness, stroke, effectShadow, strokeDash)
        {
            Points = points;
        }

        #endregion Constructors

        #region Properties (1)

        /// <summary>
        /// Written under a points element with one point child each; a null array leaves the
        /// element out, and an empty array writes it empty.
        /// </summary>
        [XmlArray("points")]
        [XmlArrayItem("point")]
        public FileMediaPoint[] Points { get; set; }

        #endregion Properties
    }

    [Serializable]
    [XmlType("rectangle")]
    public class FileV3MediaDrawingRectangle : FileV3MediaDrawingShape
    {
        #region Constructors (2)

        public FileV3MediaDrawingRectangle()
        { }

        /// <summary>
        /// Unlike MediaDrawingRectangleParams, this constructor takes radiusX before radiusY.
        /// </summary>
        public FileV3MediaDrawingRectangle(
            string text,
            FileV3MediaFont font,
            FileMediaRect rect,
            FileMediaColor fill,
            FileMediaColor stroke,
            double strokeThickness,
            FIleV3MediaShadowType effectShadow,
            FileMediaDash strokeDash,
            double radiusX,
            double radiusY)
            : base(text, font, rect, fill, stroke, strokeThickness, effectShadow, strokeDash)
        {
            RadiusX = radiusX;
            RadiusY = radiusY;
        }

        #endregion Constructors

        #region Properties (2)

        /// <summary>
        /// XmlSerializer writes doubles with invariant formatting, so files read the same under any
        /// locale.
        /// </summary>
        [XmlAttribute("radiusX")]
        public double RadiusX { get; set; }

        [XmlAttribute("radiusY")]
        public double RadiusY { get; set; }

        #endregion Properties
    }

    [Serializable]
    [XmlType("sequence")]
    public class FileV3MediaDrawingSequence : FileV3MediaDrawingLineBase
    {
        #region Constructors (2)

        public FileV3MediaDrawingSequence()
        { }

        /// <summary>
        /// Takes sequenceId first, then the two points, then the stroke values for the base.
        /// </summary>
        public FileV3MediaDrawingSequence(
            int sequenceId,
            FileMediaPoint start,
            FileMediaPoint end,
            double strokeThickness,
            FileMediaColor stroke,
            FIleV3MediaShadowType effectShadow,
            FileMediaDash strokeDash)
            : base(strokeThickness, stroke, effectShadow, strokeDash)
        {
            Start = start;
            End = end;
            SequenceId = sequenceId;
        }

        #endregion Constructors

        #region Properties (3)

        [XmlElement("start")]
        public FileMediaPoint Start { get; set; }

        [XmlElement("end")]
        public FileMediaPoint End { get; set; }

        /// <summary>
        /// An int with no range check, so zero or negative values round-trip as given.
        /// </summary>
        [XmlAttribute("sequenceId")]
        public int SequenceId { get; set; }

        #endregion Properties
    }

    /// <summary>
    /// Abstract holder of the properties shared by ellipse, rectangle and text; as an abstract type
    /// it never appears as an xsi:type value itself.
    /// </summary>
    [Serializable]
    public abstract class FileV3MediaDrawingShape : FileV3MediaDrawingBase
    {
        protected FileV3MediaDrawingShape()
        { }

        /// <summary>
        /// Takes effectShadow before strokeDash, the reverse of the property order below; derived
        /// constructors pass them through in this order.
        /// </summary>
        protected FileV3MediaDrawingShape(
            string text,
            FileV3MediaFont font,
            FileMediaRect rect,
            FileMediaColor fill,
            FileMediaColor stroke,
            double strokeThickness,
            FIleV3MediaShadowType effectShadow,
            FileMediaDash strokeDash)
        {
            Text = text;
            Font = font;
            Rect = rect;
            Fill = fill;
            Stroke = stroke;
            StrokeThickness = strokeThickness;
            EffectShadow = effectShadow;
            StrokeDash = strokeDash;
        }

        #region Properties (7)

        [XmlAttribute("text")]
        public string Text { get; set; }

        [XmlElement("font")]
        public FileV3MediaFont Font { get; set; }

        [XmlElement("rect")]
        public FileMediaRect Rect { get; set; }

        [XmlElement("fill")]
        public FileMediaColor Fill { get; set; }

        [XmlElement("stroke")]
        public FileMediaColor Stroke { get; set; }

        [XmlAttribute("strokeThickness")]
        public double StrokeThickness { get; set; }

        /// <summary>
        /// A child element, while thickness and shadow are attributes on the drawing element
        /// itself.
        /// </summary>
        [XmlElement("strokeDash")]
        public FileMediaDash StrokeDash { get; set; }

        /// <summary>
        /// Written as the shadow attribute, the same name FileV3MediaFont uses for its own shadow
        /// setting.
        /// </summary>
        [XmlAttribute("shadow")]
        public FIleV3MediaShadowType EffectShadow { get; set; }

        #endregion Properties
    }

    /// <summary>
    /// Adds no members; its XmlType name matches the Text attribute name, but one names an element
    /// type and the other an attribute, so the two do not clash.
    /// </summary>
    [Serializable]
    [XmlType("text")]
    public class FileV3MediaDrawingText : FileV3MediaDrawingShape
    {
        #region Constructors (2)

        public FileV3MediaDrawingText()
        { }

        public FileV3MediaDrawingText(
            string text,
            FileV3MediaFont font,
            FileMediaRect rect,
            FileMediaColor fill,
            FileMediaColor stroke,
            double strokeThickness,
            FIleV3MediaShadowType effectShadow,
            FileMediaDash strokeDash)
            : base(text, font, rect, fill, stroke, strokeThickness, effectShadow, strokeDash)
        {
        }

        #endregion Constructors
    }
}
