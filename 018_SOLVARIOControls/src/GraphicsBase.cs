using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using SOLVARIO.Common.FileSystem.Data;

namespace SOLVARIO.Controls
{
    /// <summary>
    /// Base class for all graphics types in the drawings editor.
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Reviewed")]
    [DebuggerDisplay("Id = {Id}")]
    public abstract class GraphicsBase : DrawingVisual, IShapeSupport
    {
        #region Constructor

        /// <summary>
        /// The scale is stored as given. Only ActualLineWidth treats a value of 0 or below
        /// specially.
        /// </summary>
        protected GraphicsBase(ShapeOptions shapeOptions, double actualScale)
        {
            _shapeOptions = shapeOptions;
            _graphicsActualScale = actualScale;
        }

        #endregion

        #region Fields
        
        /// <summary>
        /// Both sizes are in screen units and are divided by the scale before use.
        /// </summary>
        protected const double HitTestWidth = 8.0;
        protected const double HandleSize = 12.0;
        protected double _graphicsActualScale;
        protected bool _selected;
        protected ShapeOptions _shapeOptions;
        #endregion

        #region Properties

        /// <summary>Gets the handle count</summary>
        /// <value>The handle count.</value>
        public abstract int HandleCount { get; }

        /// <summary>Gets (or sets) the ID of the graphic.</summary>
        public int Id { get; set; }

        /// <summary>Gets (or sets) the selection state of the graphic.</summary>
        public bool IsSelected
        {
            get
            {
                return _selected;
            }

            set
            {
                // Every assignment redraws, even an unchanged value.
                _selected = value;
                RefreshDrawing();
            }
        }

        /// <summary>
        /// Gets or sets the shape options.
        /// </summary>
        public ShapeOptions ShapeOptions
        {
            get { return _shapeOptions; }
            set
            {
                _shapeOptions = value;
                RefreshDrawing();
            }
        }

        /// <summary>
        /// Gets or sets the actual scale.
        /// </summary>
        /// <value>The actual scale.</value>
        public double ActualScale
        {
            get { return _graphicsActualScale; }
            set { _graphicsActualScale = value; }
        }

        /// <summary>
        /// Gets the actual width of the line.
        /// </summary>
        /// <value>The width of the line.</value>
        protected double ActualLineWidth
        {
            // Example: weight 4 at scale 2 gives 2. At scale 0 or below the raw weight is used.
            get { return _graphicsActualScale <= 0 ? ShapeOptions.OutlineWeight : (ShapeOptions.OutlineWeight / _graphicsActualScale); }
        }

        /// <summary>
        /// Gets the width of the line plus the hit test area
        /// </summary>
        /// <value>The width of the line hit test.</value>
        protected double LineHitTestWidth
        {
            // Example: a line of 2 still hits within 8; a line of 12 hits within 12.
            get { return Math.Max(HitTestWidth, ActualLineWidth); }
        }

        /// <summary>Gets or sets the text.</summary>
        /// <value>The text.</value>
        public string Text { get; set; }

        #endregion

        #region Methods

        public virtual void Normalize()
        {
        }

        /// <summary>
        /// Handles are drawn only while selected. The shadow effect is reset on every draw.
        /// </summary>
        public virtual void Draw(DrawingContext drawingContext)
        {
            if (IsSelected)
            {
                DrawTracker(drawingContext);
            }
            DrawEffects();
        }

        public virtual void DrawTracker(DrawingContext drawingContext)
        {
            for (int i = 1; i <= HandleCount; i++)
                DrawTrackerRectangle(drawingContext, GetHandleRectangle(i));
        }

        static void DrawTrackerRectangle(DrawingContext drawingContext, Rect rectangle)
        {
            // Example: a 12x12 handle rect at (0,0) gives inner rect (3,3,6,6), center (6,6) and
            // radius 3, so the ring is drawn with radius 5.
            var innerRect = new Rect(rectangle.Left + rectangle.Width / 4.0, rectangle.Top + rectangle.Height / 4.0, rectangle.Width / 2.0, rectangle.Height / 2.0);
            var center = new Point((innerRect.Left + innerRect.Right) / 2, (innerRect.Top + innerRect.Bottom) / 2);
            double radius = ((innerRect.Right - innerRect.Left) / 2);

            drawingContext.DrawEllipse(new SolidColorBrush(Colors.White), new Pen(new SolidColorBrush(Colors.Gray), 0.4), center, radius + 2, radius + 2);
        }

        public virtual void DrawEffects()
        {
            if (ShapeOptions.EffectShadow != ShadowStyle.None)
            {
                // Opacity follows the fill alpha, else the outline alpha, else 0.7, and is capped
                // at 0.7. E.g. fill alpha 128 gives about 0.50; alpha 255 gives 1.0, capped to
                // 0.7.
                var dEffect = 0.7;
                if (ShapeOptions.FillColor != Colors.Transparent)
                {
                    var color = ShapeOptions.FillColor;
                    dEffect = (color.A / 255.0);
                }
                else if (ShapeOptions.OutlineColor != Colors.Transparent)
                {
                    dEffect = (ShapeOptions.OutlineColor.A / 255.0);
                }
                dEffect = dEffect > 0.7 ? 0.7 : dEffect;


                // DropShadowEffect angles run counterclockwise from the right, so 270 is straight
                // down. Styles not listed below keep direction 0 and depth 2.
                var effect = new DropShadowEffect() { BlurRadius = 5, Opacity = dEffect, Direction = 0d, ShadowDepth = 2 };

                switch (ShapeOptions.EffectShadow)
                {
                    case ShadowStyle.OuterBottomLeft:
                        effect.Direction = 225d;
                        break;
                    case ShadowStyle.OuterBottom:
                        effect.Direction = 270d;
                        break;
                    case ShadowStyle.DownRight:
                        effect.Direction = 315d;
                        break;
                    case ShadowStyle.OuterLeft:
                        effect.Direction = 180d;
                        break;
                    case ShadowStyle.OuterCenter:
                        // Zero depth keeps the shadow centred on the shape.
                        effect.ShadowDepth = 0;
                        break;
                    case ShadowStyle.OuterRight:
                        effect.Direction = 0d;
                        break;
                    case ShadowStyle.OuterTopLeft:
                        effect.Direction = 135d;
                        break;
                    case ShadowStyle.OuterTop:
                        effect.Direction = 90d;
                        break;
                    case ShadowStyle.OuterTopRight:
                        effect.Direction = 45d;
                        break;
                }
                Effect = effect;
            }
            else
                Effect = null;
        }

        /// <summary>
        /// Calls are omitted unless DEBUG is defined.
        /// </summary>
        [Conditional("DEBUG")]
        public virtual void Dump()
        {
            Trace.WriteLine(GetType().Name);
            Trace.WriteLine("ID = " + Id.ToString(CultureInfo.InvariantCulture) + "   Selected = " + _selected.ToString(CultureInfo.InvariantCulture));
            Trace.WriteLine("objectColor = " + ColorToDisplay(ShapeOptions.OutlineColor) + "  lineWidth = " + DoubleForDisplay(ShapeOptions.OutlineWeight));
        }

        static string DoubleForDisplay(double value)
        {
            return ((float)value).ToString("f2", CultureInfo.InvariantCulture);
        }

        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters", MessageId = "System.Diagnostics.Trace.WriteLine(System.String)", Justification = "Reviewed")]
        static string ColorToDisplay(Color value)
        {
            return "R:" + value.R.ToString(CultureInfo.InvariantCulture) + " G:" + value.G.ToString(CultureInfo.InvariantCulture) + " B:" + value.B.ToString(CultureInfo.InvariantCulture);
        }

        public void RefreshDrawing()
        {
            // RenderOpen replaces the visual's whole content, so Draw must emit everything, and
            // Close commits it.
            DrawingContext dc = RenderOpen();

            Draw(dc);

            dc.Close();
        }

        public Rect GetHandleRectangle(int handleNumber)
        {
            Point point = GetHandle(handleNumber);
            // Handles keep a fixed on-screen size unless the line is thicker. E.g. scale 2 gives
            // 12/2 = 6; a weight of 10 at scale 2 gives 5 × 1.1 = 5.5, so the size is 6.
            var actualSize = Math.Max(HandleSize / _graphicsActualScale, ActualLineWidth * 1.1);
            return new Rect(point.X - actualSize / 2.0, point.Y - actualSize / 2.0, actualSize, actualSize);
        }

        #endregion

        #region methods IShapeSupport

        /// <summary>
        /// Implemented explicitly, so these flags are seen only through IShapeSupport. Base shapes
        /// report no arrow or dash support.
        /// </summary>
        bool IShapeSupport.Applyable
        {
            get { return true; }
        }

        bool IShapeSupport.ArrowSupport
        {
            get { return false; }
        }

        bool IShapeSupport.OutlineSupport
        {
            get { return true; }
        }

        bool IShapeSupport.FillSupport
        {
            get { return true; }
        }

        bool IShapeSupport.EffectSupport
        {
            get { return true; }
        }

        bool IShapeSupport.ArrangeSupport
        {
            get { return true; }
        }

        bool IShapeSupport.DashSupport
        {
            get { return false; }
        }


        #endregion



        #region Abstract Methods


        /// <summary>Determines whether the graphic contains the given point.</summary>
        /// <param name="point">The point to test.</param>
        /// <returns></returns>
        public abstract bool Contains(Point point);

        public abstract PropertiesGraphicsBase CreateSerializedObject();

        /// <summary>Returns a cursor to use when the mouse pointer is over the given handle.</summary>
        /// <param name="handleNumber">The handle to test.</param>
        /// <returns></returns>
        public abstract Cursor GetHandleCursor(int handleNumber);

        /// <summary>Returns the point that corresponds to the given handle on the graphic.</summary>
        /// <param name="handleNumber">The number of the handle.</param>
        /// <returns></returns>
        public abstract Point GetHandle(int handleNumber);

        /// <summary>Determines whether the graphic has 0 size in any dimension.</summary>
        /// <returns></returns>
        public abstract bool IsZeroSize();

        /// <summary>Determines whether the given point hits the graphic.</summary>
        /// <param name="point">The point to test.</param>
        /// <returns></returns>
        public abstract int MakeHitTest(Point point);

        /// <summary>Determines whether the graphic intersects a given rectangle.</summary>
        /// <param name="rectangle">The rectangle to test.</param>
        /// <returns></returns>
        public abstract bool IntersectsWith(Rect rectangle);

        /// <summary>Moves the graphic a given amount.</summary>
        /// <param name="deltaX">Amount to move along the X axis.</param>
        /// <param name="deltaY">Amount to move along the Y axis.</param>
        /// <returns></returns>
        public abstract void Move(double deltaX, double deltaY);

        /// <summary>
        /// Moves the point of the handle
        /// </summary>
        /// <param name="point"></param>
        /// <param name="handleNumber"></param>
        public abstract void MoveHandleTo(Point point, int handleNumber);

        #endregion
        /// <summary>
        /// Copies by round-tripping through the serialized form, so only stored fields survive. Id
        /// and selection are not carried over, and a cloned blur has no image source and scale 1.
        /// </summary>
        public GraphicsBase Clone()
        {
            var po = CreateSerializedObject();
            return po.CreateGraphics();
        }
    }
}
