/*
 * Abstract base for filled, stroked shapes with optional text. It stores the styling properties
 * and, through RebuildPen, turns the colours into a stroke pen and fill and text brushes. A colour
 * of Color.Empty leaves that brush or pen null, which subclasses read as "do not draw this part".
 * Text and Font setters do not rebuild, because no pen or brush depends on them.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace SOLVARIO.Capturing
{
    public abstract class SurfaceDrawingShape : SurfaceDrawing
    {
        private String _text;
        private Font _font;
        private Color _fill;
        private Color _fontColor;
        private Color _stroke;
        private double _strokeThickness;
        private DashStyle _strokeDash;
        protected Pen _strokePen;
        protected Brush _fillBrush;
        protected Brush _textBrush;


        protected SurfaceDrawingShape(Color fill, Color stroke, double strokeThickness, DashStyle strokeDash, String text, Font font, Color fontColor)
        {
            // A font is required only when text is given; shapes without text may pass null.
            if (!string.IsNullOrEmpty(text) && font == null)
                throw new ArgumentNullException("font", "Font is not specified.");
            _fill = fill;
            _stroke = stroke;
            _strokeThickness = strokeThickness;
            _strokeDash = strokeDash;

            _text = text;
            _font = font;
            _fontColor = fontColor;
            RebuildPen();
        }

        public String Text
        {
            get { return _text; }
            set { Set("Text", ref _text, value); }
        }

        public Font Font
        {
            get { return _font; }
            set { Set("Font", ref _font, value); }
        }

        public Color FontColor
        {
            get { return _fontColor; }
            set
            {
                if (Set("FontColor", ref _fontColor, value))
                {
                    RebuildPen();
                }
            }
        }

        public Color Fill
        {
            get { return _fill; }
            set
            {
                if (Set("Fill", ref _fill, value))
                {
                    RebuildPen();
                }
            }
        }

        public Color Stroke
        {
            get { return _stroke; }
            set
            {
                if (Set("Stroke", ref _stroke, value))
                {
                    RebuildPen();
                }
            }
        }



        public double StrokeThickness
        {
            get { return _strokeThickness; }
            set
            {
                if (Set("StrokeThickness", ref _strokeThickness, value))
                {
                    RebuildPen();
                }
            }
        }

        public DashStyle StrokeDash
        {
            get { return _strokeDash; }
            set
            {
                if (Set("StrokeDash", ref _strokeDash, value))
                {
                    RebuildPen();
                }
            }
        }

        /// <summary>
        /// Builds new pen and brush objects each time a relevant property actually changes.
        /// Example: Stroke = Color.Empty makes _strokePen null, so SurfaceDrawingRectangle draws no
        /// outline.
        /// </summary>
        protected void RebuildPen()
        {
            _strokePen = !Stroke.IsEmpty ? new Pen(Stroke, (float)StrokeThickness) { DashStyle = StrokeDash } : null;
            _fillBrush = !Fill.IsEmpty ? new SolidBrush(Fill) : null;
            _textBrush = !FontColor.IsEmpty ? new SolidBrush(FontColor) : null;
        }

    }
}
