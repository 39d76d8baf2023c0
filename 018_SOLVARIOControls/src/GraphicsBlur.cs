/*
 * Draws a rectangular area that shows a blurred copy of an image, on top of the shared rectangle
 * behaviour for geometry, text and handles. Draw paints the blurred image first and then defers to
 * the base drawing for text and the selection border. The fill, outline, effect and arrange
 * features are switched off through the shape-support interface. Hit testing and serialization are
 * plain rectangle operations.
 */
namespace SOLVARIO.Controls
{
    #region References

    using System;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Controls;
    using System.Windows.Media.Effects;

    #endregion

    /// <summary>
    /// Rectangle type of drawing object.
    /// </summary>
    public class GraphicsBlur : GraphicsRectangleBase, IShapeSupport, IImageSourceSupport
    {
        #region Constructor

        /// <summary>
        /// The image is only stored here; it is read on every Draw, so it can be replaced later
        /// through the ImageSource property.
        /// </summary>
        public GraphicsBlur(
            Point topLeft,
            Point bottomRight,
            ShapeOptions shapeOptions,
            string text,
            FontOptions fontOptions,  
            ImageSource imageSource,
            double actualScale)
            : base(topLeft, bottomRight, shapeOptions, text, fontOptions, actualScale) 
        {
            this.ImageSource = imageSource;
        }

        /// <summary>
        /// Builds a 100 by 100 area at the origin with default shape and font options, no text, no
        /// image and a scale of 1.0.
        /// </summary>
        public GraphicsBlur()
            : this(
                new Point(0, 0),
                new Point(100, 100),
                ShapeOptions.Default,
                null,
                FontOptions.Default,
                null, 
                1.0) { }

        #endregion

        #region IShapeSupport

        /// <summary>
        /// Always false, so fill colour cannot be applied to this shape.
        /// </summary>
        bool IShapeSupport.FillSupport
        {
            get
            {
                return false;
            }
        }

        bool IShapeSupport.OutlineSupport
        {
            get
            {
                return false;
            }
        }

        bool IShapeSupport.EffectSupport
        {
            get
            {
                return false;
            }
        }

        bool IShapeSupport.ArrangeSupport
        {
            get
            {
                return false;
            }
        }

        #endregion

        #region IImageSourceSupport


        public ImageSource ImageSource { get; set; }

        #endregion

        #region Drawing

        public override void Draw(DrawingContext drawingContext)
        {
            if (drawingContext == null)
            {
                throw new ArgumentNullException("drawingContext");
            }

            // The blur goes down before base.Draw, so any text and the selection border are
            // painted over it.
            DrawRectangleGeometry(drawingContext, this.Rectangle);
            base.Draw(drawingContext);
        }

        /// <summary>
        /// Unlike the base version, the thin black border is drawn whatever the fill and outline
        /// colours are; the base Draw calls it only while the shape is selected.
        /// </summary>
        protected override void DrawBorder(DrawingContext drawingContext)
        {
            drawingContext.DrawRectangle(null, new Pen(new SolidColorBrush(Colors.Black), 0.6), this.Rectangle);
        }

        #endregion
        
        /// <summary>
        /// Intentionally empty: no effects are drawn for this shape.
        /// </summary>
        public override void DrawEffects() {}

        #region Behavior

        public override bool Contains(Point point)
        {
            // Uses the normalized Rectangle, so the hit area stays correct even when the corners
            // have been dragged past each other.
            return this.Rectangle.Contains(point);
        }

        #endregion

        public override PropertiesGraphicsBase CreateSerializedObject()
        {
            return new PropertiesGraphicsBlur(this);
        }

        private void DrawRectangleGeometry(DrawingContext drawingContext, Rect rectangle)
        {
            // Without an image nothing is painted, and only the text and border can appear.
            if (this.ImageSource == null)
            {
                return;
            }

            Image blur = new Image();
            blur.Source = this.ImageSource;
            // A new Image element and BlurEffect with radius 15 are created on every draw.
            blur.Effect = new BlurEffect() { Radius = 15 };

            VisualBrush visualBrush = new VisualBrush(blur);
            visualBrush.ViewboxUnits = BrushMappingMode.Absolute;
            visualBrush.AlignmentX = AlignmentX.Center;
            visualBrush.AlignmentY = AlignmentY.Center;
            visualBrush.Stretch = Stretch.None;
            // The absolute viewbox equals the target rectangle and Stretch is None, so the brush
            // shows the part of the blurred image lying at the shape's own coordinates, unscaled.
            // For example, a shape at (50,50,100,80) shows the image region (50,50,100,80),
            // blurred.
            visualBrush.Viewbox = rectangle;


            drawingContext.DrawRectangle(visualBrush, null, rectangle);
        }
    }
}
