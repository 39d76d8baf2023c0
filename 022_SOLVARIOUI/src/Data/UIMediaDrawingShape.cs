/*
 * An abstract base for rectangular drawings defined by two corner points. It supplies eight resize
 * handles, hit testing, moving, normalizing, centred text rendering and in-place text editing.
 * Rectangle derives an ordered rectangle from TopLeft and BottomRight even after a drag has
 * crossed them, and most geometry and drawing members read it. Editing places a GraphicsTextBox on
 * the parent DrawingCanvas inside a 10-unit inset and clears Text while the box is open. On
 * EndEditing it publishes a text-change message rather than assigning Text. GraphicsTextBox undoes
 * focus loss during the first 100 ms after editing starts.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using GalaSoft.MvvmLight.Messaging;
using SOLVARIO.Common;
using SOLVARIO.Controls;
using SOLVARIO.UI.Drawing;
using DrawingCanvas = SOLVARIO.UI.Drawing.DrawingCanvas;

namespace SOLVARIO.UI.Data
{
    [Serializable]
    public abstract class UIMediaDrawingShape : UIMediaDrawing, IMediaTextSupport
    {
        /// <summary>
        /// Non-null only while an editing box is open; IsEditing and EditingVisual report from it.
        /// </summary>
        protected GraphicsTextBox _textbox;

        protected UIMediaDrawingShape(Guid id, string text, UIMediaFont font, Rect rect, Color fill, Color stroke, double strokeThickness, UIMediaDashStyle strokeDash, UIMediaShadowType effectShadow)
            : base(id)
        {
            _text = text;
            // A null font falls back to UIMediaFont.Default, so the drawing code can read Font
            // without null checks.
            this.Font = font ?? UIMediaFont.Default;
            _fill = fill;
            _stroke = stroke;
            _strokeThickness = strokeThickness;
            _strokeDash = strokeDash;
            _effectShadow = effectShadow;
            this.TopLeft = rect.TopLeft;
            this.BottomRight = rect.BottomRight;
        }

        #region Properties

        private string _text;
        public String Text
        {
            get { return _text; }
            set { this.Set("Text", ref _text, value); }
        }
        private UIMediaFont _font;
        public UIMediaFont Font
        {
            get { return _font; }
            set { this.Set("Font", ref _font, value); }
        }
        /// <summary>
        /// Orders the corners per axis. For example, TopLeft (50,10) and BottomRight (20,40) give
        /// Rect(20,10,30,30), so width and height are never negative.
        /// </summary>
        public Rect Rectangle
        {
            get
            {
                double x, y, width, height;
                if (TopLeft.X <= BottomRight.X)
                {
                    x = TopLeft.X;
                    width = BottomRight.X - TopLeft.X;
                }
                else
                {
                    x = BottomRight.X;
                    width = TopLeft.X - BottomRight.X;
                }
                if (TopLeft.Y <= BottomRight.Y)
                {
                    y = TopLeft.Y;
                    height = BottomRight.Y - TopLeft.Y;
                }
                else
                {
                    y = BottomRight.Y;
                    height = TopLeft.Y - BottomRight.Y;
                }
                return new Rect(x, y, width, height);
            }
        }
        /// <summary>
        /// The two corners can be in either order after a handle drag; Normalize restores TopLeft
        /// as the minimum.
        /// </summary>
        public Point TopLeft { get; protected set; }
        public Point BottomRight { get; protected set; }
        private Color _fill;
        public Color Fill
        {
            get { return _fill; }
            set { this.Set("Fill", ref _fill, value); }
        }
        private Color _stroke;
        public Color Stroke
        {
            get { return _stroke; }
            set { this.Set("Stroke", ref _stroke, value); }
        }
        private double _strokeThickness;
        public double StrokeThickness
        {
            get { return _strokeThickness; }
            set { this.Set("StrokeThickness", ref _strokeThickness, value); }
        }
        private UIMediaDashStyle _strokeDash;
        public UIMediaDashStyle StrokeDash
        {
            get { return _strokeDash; }
            set { this.Set("StrokeDash", ref _strokeDash, value); }
        }
        private UIMediaShadowType _effectShadow;
        public UIMediaShadowType EffectShadow
        {
            get { return _effectShadow; }
            set { this.Set("EffectShadow", ref _effectShadow, value); }
        }

        /// <summary>
        /// When the base graphics scale is positive the stroke is divided by it, so thickness 2 at
        /// scale 4 becomes 0.5. Otherwise the stroke thickness is used as is.
        /// </summary>
        protected override double ActualLineWidth
        {
            get
            {
                return _graphicsActualScale > 0 ? StrokeThickness / _graphicsActualScale : StrokeThickness;
            }
        }
        bool IMediaTextSupport.IsEditing
        {
            get { return _textbox != null; }
        }
        Visual IMediaTextSupport.EditingVisual
        {
            get { return _textbox; }
        }

        #endregion Properties

        #region Functions - Geometry

        public override Int32 HandleCount
        {
            get
            {
                return 8;
            }
        }
        /// <summary>
        /// Handles run clockwise from 1 at the top-left: 2 top middle, 3 top-right, 4 right middle,
        /// 5 bottom-right, 6 bottom middle, 7 bottom-left and 8 left middle. Any other number
        /// returns TopLeft.
        /// </summary>
        public override Point GetHandle(Int32 handleNumber)
        {
            Double middleX = (BottomRight.X + TopLeft.X) / 2;
            Double middleY = (BottomRight.Y + TopLeft.Y) / 2;
            Double x = TopLeft.X;
            Double y = TopLeft.Y;
            switch (handleNumber)
            {
                case 1:
                    x = TopLeft.X;
                    y = TopLeft.Y;
                    break;
                case 2:
                    x = middleX;
                    y = TopLeft.Y;
                    break;
                case 3:
                    x = BottomRight.X;
                    y = TopLeft.Y;
                    break;
                case 4:
                    x = BottomRight.X;
                    y = middleY;
                    break;
                case 5:
                    x = BottomRight.X;
                    y = BottomRight.Y;
                    break;
                case 6:
                    x = middleX;
                    y = BottomRight.Y;
                    break;
                case 7:
                    x = TopLeft.X;
                    y = BottomRight.Y;
                    break;
                case 8:
                    x = TopLeft.X;
                    y = middleY;
                    break;
            }
            return new Point(x, y);
        }
        public override Boolean IsZeroSize()
        {
            // A shape is treated as zero size only when both sides are under 2 units; a 1 by 50
            // shape is not.
            return Rectangle.Width < 2 && Rectangle.Height < 2;
        }
        public override Int32 MakeHitTest(Point point)
        {
            // Handles are checked first, so a handle overlapping the body returns its number (1 to
            // 8) rather than 0; a miss returns -1.
            if (IsSelected)
            {
                for (Int32 i = 1; i <= HandleCount; i++)
                    if (GetHandleRectangle(i).Contains(point))
                        return i;
            }
            if (Contains(point))
                return 0;
            return -1;
        }
        /// <summary>
        /// Opposite corners share a diagonal cursor, and opposite edge midpoints share a straight
        /// one.
        /// </summary>
        public override Cursor GetHandleCursor(Int32 handleNumber)
        {
            switch (handleNumber)
            {
                case 1:
                    return Cursors.SizeNWSE;
                case 2:
                    return Cursors.SizeNS;
                case 3:
                    return Cursors.SizeNESW;
                case 4:
                    return Cursors.SizeWE;
                case 5:
                    return Cursors.SizeNWSE;
                case 6:
                    return Cursors.SizeNS;
                case 7:
                    return Cursors.SizeNESW;
                case 8:
                    return Cursors.SizeWE;
                default:
                    return HelperFunctions.DefaultCursor;
            }
        }
        /// <summary>
        /// Edge handles change one coordinate only. A drag past the opposite edge leaves the
        /// corners inverted until Normalize runs, while Rectangle still reports positive sizes.
        /// </summary>
        public override void MoveHandleTo(Point point, Int32 handleNumber)
        {
            switch (handleNumber)
            {
                case 1:
                    TopLeft = point;
                    break;
                case 2:
                    TopLeft = new Point(TopLeft.X, point.Y);
                    break;
                // Handle 3 is the top-right corner, so it takes X into BottomRight and Y into
                // TopLeft; handle 7 does the reverse for the bottom-left corner.
                case 3:
                    BottomRight = new Point(point.X, BottomRight.Y);
                    TopLeft = new Point(TopLeft.X, point.Y);
                    break;
                case 4:
                    BottomRight = new Point(point.X, BottomRight.Y);
                    break;
                case 5:
                    BottomRight = point;
                    break;
                case 6:
                    BottomRight = new Point(BottomRight.X, point.Y);
                    break;
                case 7:
                    TopLeft = new Point(point.X, TopLeft.Y);
                    BottomRight = new Point(BottomRight.X, point.Y);
                    break;
                case 8:
                    TopLeft = new Point(point.X, TopLeft.Y);
                    break;
            }
            // Runs for unknown handle numbers too, which then change nothing.
            this.ReDraw();
        }
        public override Boolean IntersectsWith(Rect rectangle)
        {
            return Rectangle.IntersectsWith(rectangle);
        }
        protected override void MoveInternal(Double deltaX, Double deltaY)
        {
            this.TopLeft = new Point(TopLeft.X + deltaX, TopLeft.Y + deltaY);
            this.BottomRight = new Point(BottomRight.X + deltaX, BottomRight.Y + deltaY);
            this.ReDraw();
        }
        /// <summary>
        /// Swaps coordinates on each crossed axis so TopLeft becomes the minimum corner, then
        /// truncates both corners to whole numbers.
        /// </summary>
        public override void Normalize()
        {
            if (TopLeft.X > BottomRight.X)
            {
                Double temp = TopLeft.X;
                TopLeft = new Point(BottomRight.X, TopLeft.Y);
                BottomRight = new Point(temp, BottomRight.Y);
            }
            if (TopLeft.Y > BottomRight.Y)
            {
                Double temp = TopLeft.Y;
                TopLeft = new Point(TopLeft.X, BottomRight.Y);
                BottomRight = new Point(BottomRight.X, temp);
            }
            // The cast truncates toward zero: 10.7 becomes 10 and -3.5 becomes -3.
            TopLeft = new Point((Int32)TopLeft.X, (Int32)TopLeft.Y);
            BottomRight = new Point((Int32)BottomRight.X, (Int32)BottomRight.Y);
        }

        #endregion Functions - Geometry

        #region Functions - Drawing

        /// <summary>
        /// Text is drawn first, then the selection border, then whatever the base draws on top.
        /// </summary>
        protected override void DrawInternal(DrawingContext drawingContext)
        {
            this.DrawText(drawingContext);
            if (IsSelected)
                this.DrawSelectionBorder(drawingContext);
            base.DrawInternal(drawingContext);
        }
        protected virtual void DrawSelectionBorder(DrawingContext drawingContext)
        {
            // A selected shape with neither fill nor stroke would otherwise be invisible, so a
            // thin black outline marks its bounds; shapes with either colour get none.
            if (this.Fill == Colors.Transparent &&
                this.Stroke == Colors.Transparent)
                drawingContext.DrawRectangle(null, new Pen(new SolidColorBrush(Colors.Black), 0.6d), this.Rectangle);
        }
        public virtual void DrawText(DrawingContext drawingContext)
        {
            Rect rect;
            // Returns true when the shape is too small for the inset text area, and then no text
            // is drawn.
            if (this.GetEditingRect(out rect))
                return;

            String tempText = this.Text ?? String.Empty;

            // Writes the backing field directly rather than through the Font setter, replacing a
            // non-positive size with 12.
            if (_font.Size <= 0)
                _font = _font.SetSize(12);

            DrawingGroup group = new DrawingGroup();

            using (DrawingContext groupContext = group.Open())
            {
                if (!String.IsNullOrWhiteSpace(tempText))
                {
                    // Only multi-line text is touched: each whitespace-only line gets a trailing
                    // space, so "A\r\n\r\nB" becomes "A\r\n \r\nB".
                    String[] lines = tempText.Split(new[] { "\r\n" }, StringSplitOptions.None);
                    if (lines.Length > 1)
                    {
                        for (int i = 0; i < lines.Length; i++)
                        {
                            if (String.IsNullOrWhiteSpace(lines[i]))
                                lines[i] += ' ';
                        }
                        tempText = String.Join("\r\n", lines);
                    }
                }
                FormattedText formattedText;
                Rect textRect;
                GetFormattedText(tempText, rect, out formattedText, out textRect);

                groupContext.DrawText(formattedText, new Point(textRect.Left, textRect.Top));
            }
            // Draw a formatted text string into the DrawingContext.
            drawingContext.DrawDrawing(group);
        }
        /// <summary>
        /// True means there is no room: either side of 21 or less. Otherwise the rect is inset by
        /// 10 on every side, so 100 by 50 at (0,0) becomes (10,10,80,30).
        /// </summary>
        private Boolean GetEditingRect(out Rect rect)
        {
            rect = this.Rectangle;
            if ((rect.Width <= 21) ||
                (rect.Height <= 21))
                return true;
            rect = new Rect(
                rect.X + 10,
                rect.Y + 10,
                rect.Width - 20,
                rect.Height - 20);
            return false;
        }
        private void GetFormattedText(string text, Rect rect, out FormattedText formattedText, out Rect textRect)
        {
            Typeface typeface = new Typeface(
                new FontFamily(Font.FontFamily),
                Font.Style,
                Font.Weight,
                Font.Stretch);
            // Text wraps at the inset width, and overflow is cut with a character ellipsis.
            formattedText = new FormattedText(text, System.Globalization.CultureInfo.InvariantCulture, FlowDirection.LeftToRight, typeface, Font.Size, new SolidColorBrush(Font.Color))
            {
                MaxTextWidth = rect.Width,
                TextAlignment = Font.TextAlignment,
                Trimming = TextTrimming.CharacterEllipsis
            };
            formattedText.SetTextDecorations(Font.TextDecorations.ToTextDecoration());

            double textWidth = rect.Width;
            double textHeight = formattedText.Height;
            // Centres the text block vertically: top 10, height 30 and text height 14 give a top
            // of 18.
            double textTop = rect.Top + (rect.Height - textHeight) / 2;
            double textLeft = rect.Left;

            textRect = new Rect(
                 textLeft,
                 textTop,
                 textWidth,
                 textHeight);
        }

        /// <summary>
        /// Closes any open editor first, committing its content, so at most one box exists per
        /// shape.
        /// </summary>
        public virtual void StartEditing(DrawingCanvas parent)
        {
            EndEditing();
            Rect rect;
            if (this.GetEditingRect(out rect))
                return;
            String text = this.Text ?? String.Empty;

            // Height NaN lets the box size itself to its wrapped content. The caret starts at the
            // end of the existing text.
            _textbox = new GraphicsTextBox()
            {
                Width = rect.Width,
                Height = double.NaN,

                FontFamily = new FontFamily(Font.FontFamily),
                FontSize = Font.Size,
                FontStretch = Font.Stretch,
                FontStyle = Font.Style,
                FontWeight = Font.Weight,
                TextDecorations = Font.TextDecorations.ToTextDecoration(),

                Text = text,
                OldText = text,

                Foreground = new SolidColorBrush(Font.Color),
                Background = null,
                BorderBrush = null,
                BorderThickness = new Thickness(0),
                Margin = new Thickness(0),
                Padding = new Thickness(-2),

                AcceptsReturn = true,
                TextWrapping = TextWrapping.Wrap,
                TextAlignment = Font.TextAlignment,
                SelectionStart = text.Length
            };
            // Adding the box to the parent's Children is what EndEditing relies on when it casts
            // the box's Parent to DrawingCanvas.
            parent.Children.Add(_textbox);

            Canvas.SetLeft(_textbox, rect.Left);
            Canvas.SetTop(_textbox, rect.Top);

            _textbox.Width = _textbox.Width;
            _textbox.Height = _textbox.Height;

            _textbox.Focus();
            // The timestamp starts the 100 ms window during which GraphicsTextBox undoes focus
            // loss.
            _textbox.FocusedAt = DateTime.Now;
            _textbox.LostFocus += OnTextBoxLostFocus;
            _textbox.LostKeyboardFocus += OnTextBoxLostKeyboardFocus;
            _textbox.PreviewKeyDown += OnTextBoxPreviewKeyDown;
            _textbox.SizeChanged += OnTextBoxSizeChanged;
            // Text is cleared so the rendered text does not show under the box. It is not restored
            // locally; EndEditing publishes the box content instead.
            this.Text = String.Empty;
            base.ReDraw();
        }
        /// <summary>
        /// As wrapping changes the box height, the box is re-centred vertically with the same
        /// formula GetFormattedText uses.
        /// </summary>
        private void OnTextBoxSizeChanged(object sender, SizeChangedEventArgs e)
        {
            TextBox textbox = (TextBox)sender;
            Rect rect;
            if (this.GetEditingRect(out rect))
                return;
            if (double.IsNaN(textbox.ActualHeight))
                return;

            double top = rect.Top + (rect.Height - textbox.ActualHeight) / 2;
            double left = rect.Left;

            Canvas.SetLeft(_textbox, left);
            Canvas.SetTop(_textbox, top);
        }
        /// <summary>
        /// Safe to call when no box is open, and it always ends with a redraw.
        /// </summary>
        public virtual void EndEditing()
        {
            if (_textbox != null)
            {
                // Removal and handler detachment happen before the comparison below, so later
                // focus events from this box no longer reach the shape.
                DrawingCanvas parent = (DrawingCanvas)_textbox.Parent;
                parent.Children.Remove(_textbox);
                _textbox.LostFocus -= OnTextBoxLostFocus;
                _textbox.LostKeyboardFocus -= OnTextBoxLostKeyboardFocus;
                _textbox.PreviewKeyDown -= OnTextBoxPreviewKeyDown;
                _textbox.SizeChanged -= OnTextBoxSizeChanged;

                String oldValue = this.Text;
                String newValue = _textbox.Text;
                // Text is empty since editing began, so any non-empty box content is published,
                // even if it is unchanged. An empty box with empty text sends nothing.
                if (oldValue != newValue)
                    PDRuntimeContext.Current.IoC.Resolve<IMessenger>().PublishInContext(new DrawingsMsg.DoChangeDrawingTextMessage(parent.ScopeId, this.Id, newValue));

                base.Children.Remove(_textbox);
                // Returns keyboard focus to the canvas.
                parent.Focus();
                _textbox = null;
            }
            base.ReDraw();
        }
        void OnTextBoxPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Escape restores the text from when editing began and then commits it. Because Text
            // was cleared, the original text is republished.
            if (e.Key == Key.Escape)
            {
                _textbox.Text = _textbox.OldText;
                EndEditing();
                e.Handled = true;
            }
        }
        /// <summary>
        /// Both kinds of focus loss commit the edit through EndEditing.
        /// </summary>
        void OnTextBoxLostFocus(object sender, RoutedEventArgs e)
        {
            this.EndEditing();
        }
        void OnTextBoxLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            this.EndEditing();
        }

        public override void DrawEffects()
        {
            base.DrawEffects();
            // The shadow is applied only when one is chosen; with None the Effect is left as
            // base.DrawEffects set it.
            if (EffectShadow != UIMediaShadowType.None)
            {
                this.Effect = UIMediaDrawingEffect.GetEffect(this.EffectShadow, this.Fill, this.Stroke);
            }
        }

        #endregion Functions - Drawing
    }

    /// <summary>
    /// A TextBox that records its pre-edit text and the time focus was given, used to survive a
    /// focus loss right after opening.
    /// </summary>
    public class GraphicsTextBox : System.Windows.Controls.TextBox
    {
        public string OldText { get; set; }
        public DateTime FocusedAt { get; set; }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            // Within 100 ms of FocusedAt, the base handling is skipped. Any selected text is
            // removed and Focus is queued on the dispatcher, so the box takes focus back after the
            // current event finishes.
            if (DateTime.Now - FocusedAt < TimeSpan.FromMilliseconds(100))
            {
                this.SelectedText = string.Empty;
                this.Dispatcher.BeginInvoke(new Func<bool>(this.Focus));
                e.Handled = false;
            }
            else
            {
                base.OnLostFocus(e);
            }
        }
        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            if (DateTime.Now - FocusedAt < TimeSpan.FromMilliseconds(100))
            {
                this.SelectedText = string.Empty;
                this.Dispatcher.BeginInvoke(new Func<bool>(this.Focus));
                // Unlike the plain LostFocus path, the keyboard-focus loss is marked handled here.
                e.Handled = true;
            }
            else
            {
                base.OnLostKeyboardFocus(e);
            }
        }

    }

}
