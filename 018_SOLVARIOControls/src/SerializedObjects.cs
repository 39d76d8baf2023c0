/*
 * Property holders that snapshot drawing shapes and rebuild them. Each class copies data out of a
 * shape in its constructor, and CreateGraphics builds a new shape from the stored values at scale
 * 1. Parameterless constructors and public get/set properties let an XML serializer fill instances
 * before CreateGraphics is called. Images travel as Base64 PNG text, and lines derive an arrow
 * style from their start and end caps when none is stored.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Xml.Serialization;
using SOLVARIO.Common.FileSystem.Data;

namespace SOLVARIO.Controls
{
    public class PropertiesGraphicsEllipse : PropertiesGraphicsRectangleBase
    {
        public PropertiesGraphicsEllipse()
        {
        }

        public PropertiesGraphicsEllipse(GraphicsEllipse g)
            : base((GraphicsRectangleBase)g)
        {
        }

        public override GraphicsBase CreateGraphics()
        {
            // Left, Top, Right and Bottom become the two corner points; the scale is fixed at 1
            // whatever scale the shape had.
            return new GraphicsEllipse(new Point(Left, Top), new Point(Right, Bottom), BuildShapeOptions(), Text, BuildFontOptions(), 1);
        }
    }

    public class PropertiesGraphicsImage : PropertiesGraphicsRectangleBase
    {
        public PropertiesGraphicsImage()
        {
        }

        public PropertiesGraphicsImage(GraphicsImage g)
            : base((GraphicsRectangleBase)g)
        {
            // The bitmap is encoded here, while the base constructor copies the rectangle and its
            // options.
            this.ImageString = BitmapSourceToString(g.BitmapSource);
        }

        // Serialized properties
        public String ImageString { set; get; }

        public override GraphicsBase CreateGraphics()
        {
            // ImageString must hold valid Base64: Convert.FromBase64String throws FormatException
            // on bad text and ArgumentNullException on null.
            return new GraphicsImage(new Point(this.Left, this.Top), new Point(this.Right, this.Bottom), 1.0, StringToBitmapSource(ImageString));
        }

        //Methods
        static private String BitmapSourceToString(BitmapSource image)
        {
            // Encodes the image as a single PNG frame into memory and returns the stream buffer as
            // Base64.
            var stream = new MemoryStream();

            BitmapEncoder encoder = new PngBitmapEncoder();

            encoder.Frames.Add(BitmapFrame.Create(image));
            encoder.Save(stream);
            return Convert.ToBase64String(stream.GetBuffer());
        }

        static private BitmapSource StringToBitmapSource(String image)
        {
            var bitmapImage = new BitmapImage();
            var stream = new MemoryStream(Convert.FromBase64String(image));

            bitmapImage.BeginInit();
            // OnLoad reads the whole stream during EndInit, so the finished bitmap does not need
            // the stream afterwards.
            bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
            bitmapImage.StreamSource = stream;
            bitmapImage.EndInit();

            return bitmapImage;
        }

    }

    public class PropertiesGraphicsLine : PropertiesGraphicsBase
    {
        //Fields
        private Point _start;
        private Point _end;
        private double _lineWidth;
        private Color _objectColor;
        private ShadowStyle _shadowStyle;
        private DashStyle _dashStyle;
        private ArrowStyle _arrowStyle;
        /// <summary>
        /// Read only by CreateGraphics to derive an arrow style; the GraphicsLine constructor never
        /// sets them, so they stay Flat, the PenLineCap default, unless assigned through StartCap
        /// and EndCap.
        /// </summary>
        private PenLineCap startCap;
        private PenLineCap endCap;

        //Constructor
        public PropertiesGraphicsLine()
        {
        }

        /// <summary>
        /// Copies geometry and outline settings; the fill colour is not kept, and CreateGraphics
        /// passes Colors.Black as the first ShapeOptions argument.
        /// </summary>
        public PropertiesGraphicsLine(GraphicsLine line)
        {
            if (line == null)
                throw new ArgumentNullException("line");

            this._start = line.Start;
            this._end = line.End;
            this._lineWidth = line.ShapeOptions.OutlineWeight;
            this._objectColor = line.ShapeOptions.OutlineColor;
            this._dashStyle = line.ShapeOptions.DashStyle;
            this._arrowStyle = line.ShapeOptions.ArrowStyle;
            this._shadowStyle = line.ShapeOptions.EffectShadow;
        }

        public override GraphicsBase CreateGraphics()
        {
            // Prise en compte des données sauvegardes par ValteVik v1.0
            if (this._arrowStyle == ArrowStyle.None)
            {
                if (StartCap == PenLineCap.Flat && EndCap == PenLineCap.Flat)
                    _arrowStyle = ArrowStyle.None;
                else if (StartCap == PenLineCap.Flat && EndCap == PenLineCap.Triangle)
                    _arrowStyle = ArrowStyle.ArrowStyle5;
                else if (StartCap == PenLineCap.Triangle && EndCap == PenLineCap.Flat)
                    _arrowStyle = ArrowStyle.ArrowStyle6;
                else if (StartCap == PenLineCap.Triangle && EndCap == PenLineCap.Triangle)
                    _arrowStyle = ArrowStyle.ArrowStyle7;
                else if (StartCap == PenLineCap.Round && EndCap == PenLineCap.Triangle)
                    _arrowStyle = ArrowStyle.ArrowStyle8;
            }

            // Line width, colour, shadow, dash and arrow style are restored; the scale is fixed at
            // 1.0.
            var line = new GraphicsLine(this._start, this._end, new ShapeOptions(Colors.Black, this._objectColor, this._lineWidth, this._shadowStyle, this._dashStyle, this._arrowStyle), 1.0);
            return line;
        }
        //Serialized properties
        public Point Start
        {
            get { return _start; }
            set { _start = value; }
        }

        public Point End
        {
            get { return _end; }
            set { _end = value; }
        }

        public double LineWidth
        {
            get { return _lineWidth; }
            set { _lineWidth = value; }
        }

        public Color ObjectColor
        {
            get { return _objectColor; }
            set { _objectColor = value; }
        }

        public ShadowStyle ShadowStyle
        {
            get { return this._shadowStyle; }
            set { this._shadowStyle = value; }
        }

        public DashStyle DashStyle
        {
            get { return this._dashStyle; }
            set { this._dashStyle = value; }
        }
        public ArrowStyle ArrowStyle
        {
            get { return this._arrowStyle; }
            set { this._arrowStyle = value; }
        }

        public PenLineCap StartCap
        {
            get { return this.startCap; }
            set { this.startCap = value; }
        }

        public PenLineCap EndCap
        {
            get { return this.endCap; }
            set { this.endCap = value; }
        }
    }

    public class PropertiesGraphicsPolyLine : PropertiesGraphicsBase
    {
        //Fields
        private Point[] _points;
        private double _lineWidth;
        private Color _objectColor;

        //Constructor
        public PropertiesGraphicsPolyLine()
        {
        }

        public PropertiesGraphicsPolyLine(GraphicsPolyLine polyLine)
        {
            if (polyLine == null)
                throw new ArgumentNullException("polyLine");

            // Only the points, width, outline colour and shadow are kept; dash and arrow style are
            // not stored.
            this._points = polyLine.GetPoints();
            this._lineWidth = polyLine.ShapeOptions.OutlineWeight;
            this._objectColor = polyLine.ShapeOptions.OutlineColor;
            ShadowStyle = polyLine.ShapeOptions.EffectShadow;
        }

        //Serialized properties
        public Point[] Points
        {
            get { return this._points; }
            set { this._points = value; }
        }

        public double LineWidth
        {
            get { return this._lineWidth; }
            set { this._lineWidth = value; }
        }

        public Color ObjectColor
        {
            get { return this._objectColor; }
            set { this._objectColor = value; }
        }

        public ShadowStyle ShadowStyle { get; set; }

        public override GraphicsBase CreateGraphics()
        {
            // Rebuilt polylines always get a solid dash and no arrow, whatever the original shape
            // had.
            var polyLine = new GraphicsPolyLine(this._points, new ShapeOptions(Colors.Black,
                this._objectColor, this._lineWidth, ShadowStyle, DashStyles.Solid, ArrowStyle.None), 1.0);
            return polyLine;
        }
    }

    public class PropertiesGraphicsRectangle : PropertiesGraphicsRectangleBase
    {
        //Constructor
        public PropertiesGraphicsRectangle()
        {
        }

        public PropertiesGraphicsRectangle(GraphicsRectangle g)
            : base((GraphicsRectangleBase)g)
        {
            if (g == null)
                throw new ArgumentNullException("g");
        }
        public override GraphicsBase CreateGraphics()
        {
            // Uses the same corner mapping as the ellipse; the rectangle classes differ only in
            // which shape type CreateGraphics creates.
            return new GraphicsRectangle(new Point(Left, Top), new Point(Right, Bottom), BuildShapeOptions(), Text, BuildFontOptions(), 1);
        }
    }

    public class PropertiesGraphicsRoundedRectangle : PropertiesGraphicsRectangleBase
    {
        //Constructor
        public PropertiesGraphicsRoundedRectangle()
        {
        }
        public PropertiesGraphicsRoundedRectangle(GraphicsRoundedRectangle g)
            : base((GraphicsRectangleBase)g)
        {
        }
        public override GraphicsBase CreateGraphics()
        {
            return new GraphicsRoundedRectangle(new Point(Left, Top), new Point(Right, Bottom), BuildShapeOptions(), Text, BuildFontOptions(), 1);
        }
    }
}
