/*
 * Implements a shape that lives in an axis-aligned box between two corner points, used by concrete
 * graphics such as the blur area. Eight resize handles move one or both corners, and Move,
 * Normalize and the Rectangle property keep the box usable even when the corners cross. Text is
 * drawn centred in a 10-unit inset of the box. In-place editing swaps the drawn text for a TextBox
 * placed on the DrawingCanvas. StartEditing clears Text while the box is open, and EndEditing,
 * reached directly, on focus loss or on Escape, copies the text back and removes the box.
 */
namespace SOLVARIO.Controls
{
    #region References

    using System;
    using System.Globalization;

    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Input;
    using System.Windows.Markup;
    using SOLVARIO.UI.Data;

    #endregion

    public abstract class GraphicsRectangleBase : GraphicsBase, ITextSupport, IShapeSupport
    {
        #region Constructor

        /// <summary>
        /// Corners are stored as given, even inverted; the Rectangle property and Normalize deal
        /// with crossed corners.
        /// </summary>
        protected GraphicsRectangleBase(
            Point topLeft,
            Point bottomRight,
            ShapeOptions shapeOptions,
            string text,
            FontOptions fontOptions,
            double actualScale)
            : base(shapeOptions, actualScale)
        {
            this.TopLeft = topLeft;
            this.BottomRight = bottomRight;
            _fontOptions = fontOptions;
            this.Text = text;
        }

        #endregion

        #region IGraphicsProperties

        /// <summary>
        /// Builds a rectangle with non-negative size from whichever corner is smaller on each axis.
        /// For example, TopLeft (50,10) and BottomRight (20,40) give x 20, y 10, width 30, height
        /// 30.
        /// </summary>
        public Rect Rectangle
        {
            get
            {
                double x1, y1, width, height;
                if (TopLeft.X <= BottomRight.X)
                {
                    x1 = TopLeft.X;
                    width = BottomRight.X - TopLeft.X;
                }
                else
                {
                    x1 = BottomRight.X;
                    width = TopLeft.X - BottomRight.X;
                }
                if (TopLeft.Y <= BottomRight.Y)
                {
                    y1 = TopLeft.Y;
                    height = BottomRight.Y - TopLeft.Y;
                }
                else
                {
                    y1 = BottomRight.Y;
                    height = TopLeft.Y - BottomRight.Y;
                }
                return new Rect(x1, y1, width, height);
            }
        }

        public Point TopLeft { get; protected set; }

        public Point BottomRight { get; protected set; }

        #endregion

        #region ITextSupport

        /// <summary>
        /// Can be null; DrawText checks for null and skips drawing, but StartEditing reads
        /// FontOptions without that check.
        /// </summary>
        protected FontOptions _fontOptions;

        bool ITextSupport.Applyable
        {
            get
            {
                return true;
            }
        }

        public FontOptions FontOptions
        {
            get
            {
                return _fontOptions;
            }
            set
            {
                _fontOptions = value;
                // Each font change redraws the shape at once.
                this.RefreshDrawing();
            }
        }

        /// <summary>
        /// Non-null exactly while an in-place edit is open; IsEditing and EditingVisual both read
        /// from it.
        /// </summary>
        protected GraphicsTextBox _textbox;

        bool ITextSupport.IsEditing
        {
            get
            {
                return _textbox != null;
            }
        }

        Visual ITextSupport.EditingVisual
        {
            get
            {
                return _textbox;
            }
        }

        #endregion

        #region IShapeSupport

        bool IShapeSupport.DashSupport
        {
            get
            {
                return true;
            }
        }

        #endregion

        #region Handles

        /// <summary>
        /// Handles are numbered 1 to 8 clockwise from the top-left corner. MakeHitTest and the
        /// handle methods use these numbers, and 0 and -1 keep their own meanings there.
        /// </summary>
        private enum Handles
        {
            TopLeft = 1,
            Top,
            TopRight,
            Right,
            BottomRight,
            Bottom,
            BottomLeft,
            Left
        }

        public override int HandleCount
        {
            get
            {
                return 8;
            }
        }

        /// <summary>
        /// The width and height locals hold the horizontal and vertical midpoints, not sizes. For
        /// example, with TopLeft (0,0) and BottomRight (100,50), handle 2 (Top) is at (50,0) and
        /// handle 4 (Right) is at (100,25). A number outside 1 to 8 gives TopLeft.
        /// </summary>
        public override Point GetHandle(int handleNumber)
        {
            double width;
            double height;
            double x1;
            double y1;
            width = (BottomRight.X + TopLeft.X) / 2;
            height = (BottomRight.Y + TopLeft.Y) / 2;
            x1 = TopLeft.X;
            y1 = TopLeft.Y;
            switch (handleNumber)
            {
                case (int)Handles.TopLeft:
                    x1 = TopLeft.X;
                    y1 = TopLeft.Y;
                    break;
                case (int)Handles.Top:
                    x1 = width;
                    y1 = TopLeft.Y;
                    break;
                case (int)Handles.TopRight:
                    x1 = BottomRight.X;
                    y1 = TopLeft.Y;
                    break;
                case (int)Handles.Right:
                    x1 = BottomRight.X;
                    y1 = height;
                    break;
                case (int)Handles.BottomRight:
                    x1 = BottomRight.X;
                    y1 = BottomRight.Y;
                    break;
                case (int)Handles.Bottom:
                    x1 = width;
                    y1 = BottomRight.Y;
                    break;
                case (int)Handles.BottomLeft:
                    x1 = TopLeft.X;
                    y1 = BottomRight.Y;
                    break;
                case (int)Handles.Left:
                    x1 = TopLeft.X;
                    y1 = height;
                    break;
            }
            return new Point(x1, y1);
        }

        public override bool IsZeroSize()
        {
            // Both sides must be under 2 units, so a 1 by 100 sliver does not count as zero size.
            return (this.Rectangle.Width < 2 && this.Rectangle.Height < 2);
        }

        /// <summary>
        /// Returns a handle number 1 to 8, 0 for the body or -1 for a miss. Handles are tested
        /// first and only while the shape is selected, so a handle overlapping the body wins.
        /// </summary>
        public override int MakeHitTest(Point point)
        {
            if (this.IsSelected)
            {
                for (int i = 1; i <= this.HandleCount; i++)
                {
                    if (this.GetHandleRectangle(i).Contains(point))
                    {
                        return i;
                    }
                }
            }
            if (this.Contains(point))
            {
                return 0;
            }
            return -1;
        }

        public override Cursor GetHandleCursor(int handleNumber)
        {
            switch (handleNumber)
            {
                case (int)Handles.TopLeft:
                    return Cursors.SizeNWSE;
                case (int)Handles.Top:
                    return Cursors.SizeNS;
                case (int)Handles.TopRight:
                    return Cursors.SizeNESW;
                case (int)Handles.Right:
                    return Cursors.SizeWE;
                case (int)Handles.BottomRight:
                    return Cursors.SizeNWSE;
                case (int)Handles.Bottom:
                    return Cursors.SizeNS;
                case (int)Handles.BottomLeft:
                    return Cursors.SizeNESW;
                case (int)Handles.Left:
                    return Cursors.SizeWE;
                default:
                    // Any number outside 1 to 8, including 0 for the body, falls back to the
                    // default cursor.
                    return HelperFunctions.DefaultCursor;
            }
        }

        /// <summary>
        /// Edge handles change one coordinate and corner handles change two. TopRight and
        /// BottomLeft change one value in each stored corner. Dragging past the opposite side
        /// inverts the corners; Rectangle still reads correctly, and Normalize puts them back in
        /// order. An unknown handle moves nothing but still redraws.
        /// </summary>
        public override void MoveHandleTo(Point point, int handleNumber)
        {
            switch (handleNumber)
            {
                case (int)Handles.TopLeft:
                    TopLeft = point;
                    break;
                case (int)Handles.Top:
                    TopLeft = new Point(TopLeft.X, point.Y);
                    break;
                case (int)Handles.TopRight:
                    BottomRight = new Point(point.X, BottomRight.Y);
                    TopLeft = new Point(TopLeft.X, point.Y);
                    break;
                case (int)Handles.Right:
                    BottomRight = new Point(point.X, BottomRight.Y);
                    break;
                case (int)Handles.BottomRight:
                    BottomRight = point;
                    break;
                case (int)Handles.Bottom:
                    BottomRight = new Point(BottomRight.X, point.Y);
                    break;
                case (int)Handles.BottomLeft:
                    TopLeft = new Point(point.X, TopLeft.Y);
                    BottomRight = new Point(BottomRight.X, point.Y);
                    break;
                case (int)Handles.Left:
                    TopLeft = new Point(point.X, TopLeft.Y);
                    break;
            }
            this.RefreshDrawing();
        }

        #endregion

        #region Behavior


        /// <summary>
        /// Tells if the graphic intersects with a rectangle.
        /// </summary>
        /// <param name="rectangle">Rectangle to test against.</param>
        /// <returns>if rectangle intersects.</returns>
        public override bool IntersectsWith(Rect rectangle)
        {
            return this.Rectangle.IntersectsWith(rectangle);
        }

        /// <summary>
        /// Moves a graphic.
        /// </summary>
        /// <param name="deltaX">Delta x.</param>
        /// <param name="deltaY">Delta y.</param>
        public override void Move(double deltaX, double deltaY)
        {
            // Both corners move by the same delta, so the size and any inversion are kept.
            TopLeft = new Point(TopLeft.X + deltaX, TopLeft.Y + deltaY);
            BottomRight = new Point(BottomRight.X + deltaX, BottomRight.Y + deltaY);
            this.RefreshDrawing();
        }

        /// <summary>
        /// Normalizes the graphic.
        /// </summary>
        public override void Normalize()
        {
            // First swaps coordinates so TopLeft is the smaller corner on each axis, then
            // truncates all four values. The int cast truncates toward zero: (10.7, -3.4) becomes
            // (10, -3). Unlike Move and MoveHandleTo, this does not call RefreshDrawing.
            if (TopLeft.X > BottomRight.X)
            {
                double x = TopLeft.X;
                TopLeft = new Point(BottomRight.X, TopLeft.Y);
                BottomRight = new Point(x, BottomRight.Y);
            }
            if (TopLeft.Y > BottomRight.Y)
            {
                double y = TopLeft.Y;
                TopLeft = new Point(TopLeft.X, BottomRight.Y);
                BottomRight = new Point(BottomRight.X, y);
            }
            TopLeft = new Point((int)TopLeft.X, (int)TopLeft.Y);
            BottomRight = new Point((int)BottomRight.X, (int)BottomRight.Y);
        }

        #endregion

        #region Drawing

        /// <summary>
        /// The order is text, then the selection border, then the base class drawing; subclasses
        /// such as the blur area paint their own content before calling this.
        /// </summary>
        public override void Draw(DrawingContext drawingContext)
        {
            DrawText(drawingContext);

            if (this.IsSelected)
            {
                DrawBorder(drawingContext);
            }
            base.Draw(drawingContext);
        }

        protected virtual void DrawBorder(DrawingContext drawingContext)
        {
            // The border is drawn only when both fill and outline are transparent, so a selected
            // shape that would otherwise be invisible still shows its outline.
            if (this.ShapeOptions.FillColor == Colors.Transparent && this.ShapeOptions.OutlineColor == Colors.Transparent)
            {
                drawingContext.DrawRectangle(null, new Pen(new SolidColorBrush(Colors.Black), 0.6), this.Rectangle);
            }
        }

        #endregion

        #region Text editing

        /// <summary>
        /// The return value means too small to hold text. When either side is 21 or less, rect
        /// stays the full rectangle and the result is true. Otherwise rect is inset by 10 on every
        /// side and the result is false. For example, (0,0,100,50) gives (10,10,80,30).
        /// </summary>
        private bool GetEditingRect(out Rect rect)
        {
            rect = this.Rectangle;

            if (rect.Width <= 21 || rect.Height <= 21)
            {
                return true;
            }

            rect = new Rect(rect.X + 10, rect.Y + 10, rect.Width - 20, rect.Height - 20);
            return false;
        }

        private void GetFormattedText(string text, Rect rect, out FormattedText formattedText, out Rect textRect)
        {
            Typeface typeface = new Typeface(
                new FontFamily(_fontOptions.FontFamily),
                _fontOptions.Style,
                _fontOptions.Weight,
                _fontOptions.Stretch);           

            formattedText = new FormattedText(
                text,
                CultureInfo.InvariantCulture,
                FlowDirection.LeftToRight,
                typeface,
                _fontOptions.Size,
                new SolidColorBrush(this.FontOptions.Color));

            // Text wraps at the editing width and ends in an ellipsis when trimmed.
            formattedText.MaxTextWidth = rect.Width;
            formattedText.TextAlignment = this.FontOptions.TextAlignment;
            formattedText.Trimming = TextTrimming.CharacterEllipsis;
            formattedText.SetTextDecorations(_fontOptions.TextDecorations);

            double width = rect.Width;
            double height = formattedText.Height;


            // Centres the text block vertically. A rect with top 10 and height 30, holding text 16
            // high, gives a top of 17. Text taller than the rect starts above it.
            double top = rect.Top + ((rect.Height - height) / 2);
            double left = rect.Left;

            textRect = new Rect(left, top, width, height);
        }    

        /// <summary>
        /// Draws the text in the editing area; nothing is drawn on a shape too small to edit.
        /// </summary>
        protected virtual void DrawText(DrawingContext drawingContext)
        {
            Rect rect;
            // Nothing is drawn while editing, because StartEditing empties Text so the TextBox is
            // not shown over a second copy of the same text.
            if (string.IsNullOrEmpty(this.Text) || _fontOptions == null || this.GetEditingRect(out rect))
            {
                return;
            }

            FormattedText formattedText;
            Rect textRect;
            GetFormattedText(this.Text, rect, out formattedText, out textRect);
            drawingContext.DrawText(formattedText, textRect.TopLeft);
        }

        public virtual void StartEditing(DrawingCanvas parent)
        {
            // Closes and commits any open edit first, so only one TextBox exists per shape.
            this.EndEditing();

            Rect rect;
            // If the shape is too small, editing does not start; the EndEditing call above has
            // already redrawn.
            if (this.GetEditingRect(out rect))
            {
                return;
            }

            string text = this.Text ?? string.Empty;

            // Height NaN lets the box size itself to its content. OldText keeps the starting text
            // so Escape can restore it, and the caret is placed at the end.
            _textbox = new GraphicsTextBox()
            {
                Width = rect.Width,
                Height = double.NaN,
                FontFamily = new FontFamily(this.FontOptions.FontFamily),
                FontSize = this.FontOptions.Size,
                FontStretch = this.FontOptions.Stretch,
                FontStyle = this.FontOptions.Style,
                FontWeight = this.FontOptions.Weight,
                TextDecorations = this.FontOptions.TextDecorations,
                Text = text,
                OldText = text,
                Foreground = new SolidColorBrush(this.FontOptions.Color),
                Background = null,
                BorderBrush = null,
                BorderThickness = new Thickness(0),
                Margin = new Thickness(0),
                Padding = new Thickness(-2),
                AcceptsReturn = true,
                TextWrapping = TextWrapping.Wrap,
                TextAlignment = this.FontOptions.TextAlignment,
                SelectionStart = text.Length,
            };

            // The TextBox is a child of the canvas passed in; EndEditing relies on this when it
            // casts the box's Parent back to DrawingCanvas.
            parent.Children.Add(_textbox);

            Canvas.SetLeft(_textbox, rect.Left);
            Canvas.SetTop(_textbox, rect.Top);

            _textbox.Width = _textbox.Width;
            _textbox.Height = _textbox.Height;

            // Focus is set before the focus-loss handlers are attached, so taking focus here
            // cannot end the edit.
            _textbox.Focus();
            _textbox.FocusedAt = DateTime.Now;
            _textbox.LostFocus += new RoutedEventHandler(this.OnTextBoxLostFocus);
            _textbox.LostKeyboardFocus += new KeyboardFocusChangedEventHandler(this.OnTextBoxLostKeyboardFocus);
            _textbox.PreviewKeyDown += new KeyEventHandler(this.OnTextBoxPreviewKeyDown);
            _textbox.SizeChanged += new SizeChangedEventHandler(this.OnTextBoxSizeChanged);

            // Text stays empty until EndEditing copies the TextBox content back. Callers reading
            // Text during an edit get an empty string.
            this.Text = string.Empty;            

            this.RefreshDrawing();
        }
            
        /// <summary>
        /// Re-centres the box vertically as it grows with wrapped lines, using the same formula as
        /// GetFormattedText so the text does not jump when editing ends.
        /// </summary>
        private void OnTextBoxSizeChanged(object sender, SizeChangedEventArgs e)
        {
            TextBox textBox = (TextBox)sender;

            Rect rect;
            if (this.GetEditingRect(out rect))
            {
                return;
            }

            if (Double.IsNaN(textBox.ActualHeight))
            {
                return;
            }

            double top = rect.Top + ((rect.Height - textBox.ActualHeight) / 2);
            double left = rect.Left;

            Canvas.SetLeft(_textbox, left);
            Canvas.SetTop(_textbox, top);
        }

        /// <summary>
        /// Safe to call with no edit open; it then only redraws. The handlers are removed with new
        /// delegates for the same instance methods, which match the ones added because delegates
        /// compare by target and method.
        /// </summary>
        public virtual void EndEditing()
        {
            if (_textbox != null)
            {
                DrawingCanvas parent = (DrawingCanvas)_textbox.Parent;
                parent.Children.Remove(_textbox);
                _textbox.LostFocus -= new RoutedEventHandler(this.OnTextBoxLostFocus);
                _textbox.LostKeyboardFocus -= new KeyboardFocusChangedEventHandler(this.OnTextBoxLostKeyboardFocus);
                _textbox.PreviewKeyDown -= new KeyEventHandler(this.OnTextBoxPreviewKeyDown);
                _textbox.SizeChanged -= new SizeChangedEventHandler(this.OnTextBoxSizeChanged);

                // Commits the edited text, or OldText after Escape, back to the shape.
                this.Text = _textbox.Text;
                
                this.Children.Remove(_textbox);

                // Focus goes back to the canvas so keyboard input returns to it after the box is
                // removed.
                parent.Focus();
          
                _textbox = null;
            }

            this.RefreshDrawing();
        }

        private void OnTextBoxPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Escape puts the original text back before ending the edit, so the commit in
            // EndEditing writes the unchanged text. Handled keeps the key from going further.
            if (e.Key == Key.Escape)
            {
                _textbox.Text = _textbox.OldText;
                this.EndEditing();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Any loss of focus commits the current text.
        /// </summary>
        private void OnTextBoxLostFocus(object sender, RoutedEventArgs e)
        {
            this.EndEditing();
        }

        private void OnTextBoxLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            this.EndEditing();
        }

        #endregion
    }
}
