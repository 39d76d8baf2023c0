/*
 * Abstract base for editable WPF drawing visuals: subclasses supply the geometry (handles, hit
 * tests, containment, moves) and this class owns rendering, selection and copying. Every visible
 * change ends in ReDraw, which reopens the visual's own render context and calls DrawInternal;
 * Move, the IsSelected setter, Set and PropertyChanged from nested values all go through it. When
 * the drawing is selected, DrawInternal draws one round marker per handle and then resets effects.
 * Handle and line sizes are divided by _graphicsActualScale, so at scale 2 they are half as large
 * in drawing units. Clone copies by converting to the model type and back through
 * UIMediaTransformer.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using SOLVARIO.Common.Data;
using SOLVARIO.UI.Drawing;

namespace SOLVARIO.UI.Data
{
    /// <summary>
    /// Represents a UI-specific drawing (or graphic image, or shape). This is the base class for all the shape characters.
    /// </summary>
    [DebuggerDisplay("Id = {Id}")]
    public abstract class UIMediaDrawing : DrawingVisual
    {                
        private bool _isSelected;
        /// <summary>
        /// Starts at 1.0 in the constructor; handle and line sizes divide by it, so a larger scale
        /// gives smaller sizes in drawing units.
        /// </summary>
        protected double _graphicsActualScale;
        
        /// <summary>
        /// Minimum hit tolerance for lines in drawing units; LineHitTestWidth never returns less
        /// than this.
        /// </summary>
        protected const double HitTestWidth = 8.0;
        protected const double HandleSize = 12.0;
        
        /// <summary>
        /// Handles are numbered from 1 to HandleCount inclusive, which is the range DrawTracker
        /// iterates.
        /// </summary>
        public abstract int HandleCount { get; }

        public abstract bool Contains(Point point);
        public abstract Point GetHandle(int handleNumber);
        public abstract bool IsZeroSize();
        public abstract int MakeHitTest(Point point);
        public abstract bool IntersectsWith(Rect rectangle);
        public abstract void MoveHandleTo(Point point, int handleNumber);
        public abstract Cursor GetHandleCursor(int handleNumber);
        protected abstract void MoveInternal(double deltaX, double deltaY);

        protected UIMediaDrawing(System.Guid id)
        {
            Id = id;
            _graphicsActualScale = 1.0;
        }

        public System.Guid Id { get; protected set; }

        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                Set("IsSelected", ref _isSelected, value);
            }
        }

        protected virtual double ActualLineWidth
        {
            get
            {
                // Inverse of the scale: at scale 2 a line is 0.5 units wide, at scale 0.5 it is 2;
                // a scale of zero or below returns 1.0 instead of dividing.
                if(!(_graphicsActualScale <= 0.0))
                {
                    return 1.0/_graphicsActualScale;
                }
                return 1.0;
            }
        }

        protected double LineHitTestWidth
        {
            get
            {
                // At scale 1 this is max(8, 1) = 8; it only exceeds 8 once the scale drops below
                // 0.125.
                return System.Math.Max(HitTestWidth, ActualLineWidth);
            }
        }

        public virtual bool IsArrangable
        {
            get
            {
                return true;
            }
        }
        
        /// <summary>
        /// Called when all point have already been set
        /// </summary>
        public virtual void Normalize()
        {

        }

        protected virtual void DrawInternal(DrawingContext drawingContext)
        {
            // Selection markers are drawn in the same render pass as the shape, so toggling
            // IsSelected relies on the ReDraw that Set performs.
            if (IsSelected)
            {
                DrawTracker(drawingContext);
            }
            DrawEffects();
        }

        public virtual void DrawTracker(DrawingContext drawingContext)
        {
            for (var i = 1; i <= HandleCount; i++)
            {
                DrawTrackerRectangle(drawingContext, GetHandleRectangle(i));
            }
        }        

        public virtual void DrawEffects()
        {
            Effect = null;
        }

        [Conditional("DEBUG")]
        public virtual void Dump()
        {
            System.Diagnostics.Trace.WriteLine(GetType().Name);
        }

        public void DrawToContext(DrawingContext drawingContext)
        {
            // Refreshes this visual's content first so the parent context receives the current
            // state.
            ReDraw();
            drawingContext.DrawVisual(this);
        }

        public void ReDraw()
        {
            // RenderOpen discards the earlier content; the new drawing takes effect when the
            // context is disposed at the end of the using block.
            using (DrawingContext drawingContext = RenderOpen())
            {
                DrawInternal(drawingContext);
            }
        }

        public Rect GetHandleRectangle(int handleNumber)
        {
            Point point = GetHandle(handleNumber);
            // At scale 1 the size is max(12, 1.1) = 12, giving a 12 by 12 square centred on the
            // handle point; at scale 2 it is max(6, 0.55) = 6.
            double size = System.Math.Max(HandleSize/_graphicsActualScale, ActualLineWidth * 1.1);
            return new Rect(point.X - size / 2, point.Y - size / 2, size, size);
        }

        public void Move(double deltaX, double deltaY)
        {
            // Geometry changes first and the redraw follows, so the tracker markers move with the
            // handles.
            MoveInternal(deltaX, deltaY);
            ReDraw();
        }

        public UIMediaDrawing Clone()
        {
            // The copy keeps the same Id, and its coordinates pass through integer truncation, so
            // a rectangle at X 10.6 comes back at X 10.
            return this.ToMediaDrawing().ToUIMediaDrawing();
        }

        protected virtual bool Set<T>(string propertyName, ref T prop, T value)
        {
            // Setting a value equal under object.Equals does nothing and returns false.
            if(!object.Equals(prop, value))
            {
                // The old value stops forwarding its changes and the new one starts, so a nested
                // object such as a UIMediaFont redraws this visual when its own properties change;
                // this method raises no PropertyChanged itself.
                if (prop is INotifyPropertyChanged)
                {
                    ((INotifyPropertyChanged) prop).PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(OnInnerPropertyChanged);
                }
                if (value is INotifyPropertyChanged)
                {
                    ((INotifyPropertyChanged) value).PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(OnInnerPropertyChanged);
                }

                prop = value;
                ReDraw();
                return true;
            }
            return false;
        }

        void OnInnerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            ReDraw();
        }

        private static void DrawTrackerRectangle(DrawingContext drawingContext, Rect rectangle)
        {
            // The inner rectangle is the middle half: a 12-unit handle gives a 6-unit inner width,
            // radius 3, and a circle of radius 5 drawn around the handle centre, white with a thin
            // gray outline.
            Rect inner = new Rect(rectangle.Left + rectangle.Width/4, rectangle.Top + rectangle.Height/4, rectangle.Width/2, rectangle.Height/2);
            Point center = new Point((inner.Left + inner.Right)/2, (inner.Top + inner.Bottom)/2);
            double radius = (inner.Right - inner.Left)/2;
            drawingContext.DrawEllipse(
                new SolidColorBrush(Colors.White),
                new Pen(new SolidColorBrush(Colors.Gray), 0.4),
                center,
                radius + 2,
                radius + 2
                );
        }
    }
}
