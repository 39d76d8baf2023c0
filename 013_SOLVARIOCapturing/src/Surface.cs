using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using GalaSoft.MvvmLight;

namespace SOLVARIO.Capturing
{
    /// <summary>
    /// A GDI+ drawing on a capture surface. Each property change (through Set) and each ReDraw()
    /// asks the surface that shows it to repaint.
    /// </summary>
    public abstract class SurfaceDrawing : ObservableObject
    {
        private bool _visible = true;

        public event EventHandler Invalidated;

        public bool Visible
        {
            get { return _visible; }
            // Set notifies only on a real change, and through RaisePropertyChanged that also
            // requests a repaint.
            set { Set("Visible", ref _visible, value); }
        }

        public void Show() { Visible = true; }

        public void Hide() { Visible = false; }

        /// <summary>
        /// This overload paints now. The parameterless ReDraw only asks the surface to repaint
        /// later.
        /// </summary>
        public void ReDraw(Graphics context)
        {
            DrawInternal(context);
        }

        public void ReDraw()
        {
            // The handler is copied first, so an unsubscribe between the check and the call cannot
            // null it.
            var handler = Invalidated;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// Every notification requests a repaint, including one raised without a property name.
        /// </summary>
        public override void RaisePropertyChanged(string propertyName = null)
        {
            base.RaisePropertyChanged(propertyName);
            ReDraw();
        }

        protected virtual void DrawInternal(Graphics context)
        {
        }
    }

    /// <summary>A stroked drawing; _pen follows Stroke, StrokeThickness and StrokeDash.</summary>
    public abstract class SurfaceDrawingLineBase : SurfaceDrawing
    {
        private Color _stroke;
        private double _strokeThickness;
        private DashStyle _strokeDash;
        protected Pen _pen;

        protected SurfaceDrawingLineBase(Color stroke, double strokeThickness, DashStyle strokeDash)
        {
            _stroke = stroke;
            _strokeThickness = strokeThickness;
            _strokeDash = strokeDash;
            RebuildPen();
        }

        public Color Stroke
        {
            get { return _stroke; }
            // Set raises the repaint request before RebuildPen runs. Invalidate only queues a
            // paint, so the paint uses the new pen.
            set { if (Set("Stroke", ref _stroke, value)) RebuildPen(); }
        }

        public double StrokeThickness
        {
            get { return _strokeThickness; }
            set { if (Set("StrokeThickness", ref _strokeThickness, value)) RebuildPen(); }
        }

        public DashStyle StrokeDash
        {
            get { return _strokeDash; }
            set { if (Set("StrokeDash", ref _strokeDash, value)) RebuildPen(); }
        }

        protected void RebuildPen()
        {
            // The thickness is narrowed to float for GDI+.
            _pen = new Pen(Stroke, (float)StrokeThickness) { DashStyle = StrokeDash };
        }
    }

    /// <summary>Paints its Drawings on a WinForms control and repaints it when one changes.</summary>
    public class SurfaceCanvas
    {
        private readonly Control _container;

        public SurfaceCanvas(Control container)
        {
            _container = container;
            Drawings = new ObservableCollection<SurfaceDrawing>();
            Drawings.CollectionChanged += OnDrawingsChanged;
            container.Paint += OnPaint;
        }

        public ObservableCollection<SurfaceDrawing> Drawings { get; protected set; }

        private void OnDrawingsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Drawings are unhooked when they leave the collection and hooked when they join it,
            // so only listed drawings cause repaints.
            if (e.OldItems != null)
                foreach (SurfaceDrawing drawing in e.OldItems) drawing.Invalidated -= OnInvalidated;
            if (e.NewItems != null)
                foreach (SurfaceDrawing drawing in e.NewItems) drawing.Invalidated += OnInvalidated;
            // Adding or removing a drawing repaints even when it raises nothing itself.
            _container.Invalidate();
        }

        private void OnInvalidated(object sender, EventArgs e)
        {
            _container.Invalidate();
        }

        private void OnPaint(object sender, PaintEventArgs e)
        {
            // Iterates a snapshot, so changes to Drawings during a paint do not break the loop.
            // Later drawings paint over earlier ones.
            foreach (var drawing in Drawings.Where(d => d.Visible).ToArray())
                drawing.ReDraw(e.Graphics);
        }
    }

    /// <summary>
    /// Borderless topmost window over the whole virtual screen on which a region is picked; its
    /// client coordinates are the zero-based screen coordinates of CaptureHelpers.
    /// </summary>
    public class SurfaceWindow : Form
    {
        public SurfaceWindow(SurfaceConfig config)
        {
            Config = config;
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            TopMost = true;
            StartPosition = FormStartPosition.Manual;
            // The window covers all monitors, so client (0, 0) is the virtual screen's top-left,
            // matching CaptureHelpers' zero-based coordinates.
            Bounds = SystemInformation.VirtualScreen;
            // Cuts flicker from the frequent invalidations that drawings trigger.
            DoubleBuffered = true;
            Canvas = new SurfaceCanvas(this);
        }

        public SurfaceConfig Config { get; protected set; }

        public SurfaceCanvas Canvas { get; protected set; }

        /// <summary>The window that opened the surface (left out of window hit tests).</summary>
        public IntPtr OwnerHandle { get; set; }
    }
}
