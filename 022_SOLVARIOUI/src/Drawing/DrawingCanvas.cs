/*
 * A WPF canvas that hosts editable drawings. It maps the current DrawingTool to a Tool object and
 * passes left-button mouse events to that tool. Its visual children are the stored drawings, then
 * the visuals of drawings being edited as text, then internal helper graphics, in that order.
 * Replacing Drawings rebuilds the visual list through a synchronizer and pushes ImageSource into
 * drawings that support an image. Deletes and moves are published as messages tagged with ScopeId,
 * and a left press pauses the undo manager until the matching release resumes it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using GalaSoft.MvvmLight.Messaging;
using SOLVARIO.Common;
using SOLVARIO.Common.UndoManager;
using SOLVARIO.Controls;
using SOLVARIO.UI.Data;
using Se7enRedLines;
using Se7enRedLines.UI;

namespace SOLVARIO.UI.Drawing
{
    public class DrawingCanvas : Canvas
    {
        /// <summary>
        /// Changing the tool calls OnDrawingToolChanged, which asks the new tool to set the cursor;
        /// the default None has no tool entry.
        /// </summary>
        public static readonly DependencyProperty DrawingToolProperty =
                DependencyProperty.Register("DrawingTool", typeof (DrawingTool), typeof (DrawingCanvas),
                                            new PropertyMetadata(DrawingTool.None,
                                                                 (o, args) =>
                                                                 ((DrawingCanvas)o).
                                                                     OnDrawingToolChanged((DrawingTool)args.OldValue,
                                                                                          (DrawingTool)args.NewValue)));


        /// <summary>
        /// Only replacing the whole collection triggers OnDrawingsChanged, which rebuilds the
        /// visual children; editing its items does not.
        /// </summary>
        public static readonly DependencyProperty DrawingsProperty =
                DependencyProperty.Register("Drawings", typeof (ObservableCollection<UIMediaDrawing>),
                                            typeof (DrawingCanvas),
                                            new PropertyMetadata(null, (o, args) =>
                                                                       ((DrawingCanvas)o).
                                                                           OnDrawingsChanged(
                                                                               (ObservableCollection<UIMediaDrawing>)
                                                                               args.OldValue,
                                                                               (ObservableCollection<UIMediaDrawing>)
                                                                               args.NewValue)));

        public static readonly DependencyProperty DrawingDefaultsProperty =
                DependencyProperty.Register("DrawingDefaults", typeof (UIMediaDrawingDefaultParams),
                                            typeof (DrawingCanvas),
                                            new PropertyMetadata(null, (o, args) =>
                                                                       ((DrawingCanvas)o).
                                                                           OnDrawingDefaultsChanged(
                                                                               (UIMediaDrawingDefaultParams)args.
                                                                                                                 OldValue,
                                                                               (UIMediaDrawingDefaultParams)args.
                                                                                                                NewValue)));

        /// <summary>
        /// Bubbling event raised by RaiseSelectionChanged; handlers attach through the
        /// SelectioChanged accessor.
        /// </summary>
        public static readonly RoutedEvent SelectionChangedEvent = EventManager.RegisterRoutedEvent(
                "SelectionChanged", RoutingStrategy.Bubble, typeof (RoutedEventHandler), typeof (DrawingCanvas));

        /// <summary>
        /// A new image is pushed into every drawing that implements IMediaImageSourceSupport, and
        /// each of those drawings is redrawn.
        /// </summary>
        public static readonly DependencyProperty ImageSourceProperty =
                DependencyProperty.Register("ImageSource", typeof (ImageSource), typeof (DrawingCanvas),
                                            new PropertyMetadata(null,
                                                                 (o, args) =>
                                                                 ((DrawingCanvas)o).
                                                                     OnImageSourceChanged((ImageSource)args.NewValue)));

        /// <summary>
        /// The Scope id property.
        /// </summary>
        public static readonly DependencyProperty ScopeIdProperty =
                DependencyProperty.Register("ScopeId", typeof (Guid), typeof (DrawingCanvas),
                                            new PropertyMetadata(Guid.Empty,
                                                                 (o, args) =>
                                                                 ((DrawingCanvas)o).
                                                                     OnScopeIdChanged((Guid)args.OldValue,
                                                                                      (Guid)args.NewValue)));

        /// <summary>
        /// Visual children 0 to Count-1. It is handed to the synchronizer created in
        /// OnDrawingsChanged; this class itself only clears it.
        /// </summary>
        private readonly VisualCollection _drawings;
        /// <summary>
        /// Transient helper visuals, such as the selection rectangle removed on cancel; they come
        /// after all other children, so they draw on top.
        /// </summary>
        private readonly VisualCollection _internalGraphics;

        /// <summary>
        /// Rebuilt whenever Drawings is replaced; Unsynch is called on the old one before it is
        /// replaced.
        /// </summary>
        private VisualCollectionSynchronizer _synchronizer;
        /// <summary>
        /// This field and _undoManager stay null in design mode, so members that publish messages
        /// or touch the undo manager depend on running outside the designer.
        /// </summary>
        private readonly IMessenger _messenger;
        private readonly IUndoManager _undoManager;

        /// <summary>
        /// Highest SequenceId among the sequence visuals, or 0 when there are none;
        /// EnumerateSequences recomputes it.
        /// </summary>
        internal int MaxAddedSequence = 0;

        /// <summary>
        /// One Tool per DrawingTool value except None; the mouse handlers treat a missing or null
        /// entry as no tool.
        /// </summary>
        private readonly Dictionary<DrawingTool, Tool> _tools = new Dictionary<DrawingTool, Tool>();
        /// <summary>
        /// Removed from Drawings when a shape-drawing operation is cancelled while the mouse is
        /// captured.
        /// </summary>
        internal UIMediaDrawing _lastDrownObject;

        public DrawingCanvas()
        {
            // Both collections are parented to this canvas; WPF renders them only because
            // VisualChildrenCount and GetVisualChild expose them.
            _drawings = new VisualCollection(this);
            _internalGraphics = new VisualCollection(this);

            // intialize tools
            _tools[DrawingTool.Pointer] = new ToolPointer();
            _tools[DrawingTool.Rectangle] = new ToolRectangle();
            _tools[DrawingTool.Ellipse] = new ToolEllipse();
            _tools[DrawingTool.Line] = new ToolLine();
            // Arrow and Highlight reuse the Line and Rectangle tool types, each with its own
            // instance.
            _tools[DrawingTool.Arrow] = new ToolLine();
            _tools[DrawingTool.PolyLine] = new ToolPolyLine();
            _tools[DrawingTool.RoundedRectangle] = new ToolRoundedRectangle();
            _tools[DrawingTool.Highlight] = new ToolRectangle();
            _tools[DrawingTool.Sequence] = new ToolSequence();
            _tools[DrawingTool.Crop] = new ToolCrop();
            _tools[DrawingTool.Text] = new ToolText();
            _tools[DrawingTool.Blur] = new ToolBlur();

            // Copies the current ScopeId, which is still the property default here;
            // OnScopeIdChanged updates the tools later.
            foreach (Tool tool in _tools.Values)
            {
                tool.ScopeId = ScopeId;
            }

            // No focus visual is drawn when the canvas takes focus on mouse down.
            FocusVisualStyle = null;
            // Focusable is set once the canvas has loaded, so the Focus() call in the mouse-down
            // handler can succeed.
            Loaded += DrawingCanvas_Loaded;
            MouseDown += DrawingCanvas_MouseDown;
            MouseMove += DrawingCanvas_MouseMove;
            MouseUp += DrawingCanvas_MouseUp;
            LostMouseCapture += DrawingCanvas_LostMouseCapture;

            if (!UIEnvironment.IsInDesignMode)
            {
                var ioC = PDRuntimeContext.Current.IoC;

                _messenger = ioC.Resolve<IMessenger>();
                _undoManager = ioC.Resolve<IUndoManager>();
            }
        }

        [Category("Common")]
        public Guid ScopeId
        {
            get
            {
                return (Guid) GetValue(ScopeIdProperty);
            }
            set
            {
                SetValue(ScopeIdProperty, value);
            }
        }

        [Category("Common")]
        public ImageSource ImageSource
        {
            get
            {
                return (ImageSource)GetValue(ImageSourceProperty);
            }
            set
            {
                SetValue(ImageSourceProperty, value);
            }
        }

        [Category("Common")]
        [Description("Gets or sets drawing tool")]
        public DrawingTool DrawingTool
        {
            get
            {
                return (DrawingTool) GetValue(DrawingToolProperty);
            }
            set
            {
                SetValue(DrawingToolProperty, value);
            }
        }

        [Category("Common")]
        public ObservableCollection<UIMediaDrawing> Drawings
        {
            get
            {
                return (ObservableCollection<UIMediaDrawing>) GetValue(DrawingsProperty);
            }
            set
            {
                SetValue(DrawingsProperty, value);
            }
        }

        [Category("Format")]
        public UIMediaDrawingDefaultParams DrawingDefaults
        {
            get
            {
                return (UIMediaDrawingDefaultParams) GetValue(DrawingDefaultsProperty);
            }
            set
            {
                SetValue(DrawingDefaultsProperty, value);
            }
        }

        /// <summary>
        /// Bounds-checked read: a null collection or an index outside 0 to Count-1 returns null
        /// instead of throwing.
        /// </summary>
        internal UIMediaDrawing this[int index]
        {
            get
            {
                if (Drawings != null && index >= 0 && index < Drawings.Count)
                {
                    return Drawings[index];
                }

                return null;
            }
        }

        internal int SelectionCount
        {
            get
            {
                if (Drawings == null)
                {
                    return 0;
                }
                // Scans every drawing's IsSelected flag each time it is read.
                return Drawings.Count(d => d.IsSelected);
            }
        }

        public IEnumerable<UIMediaDrawing> Selection
        {
            get
            {
                if (Drawings == null)
                {
                    return Enumerable.Empty<UIMediaDrawing>();
                }
                // The Where query is lazy, so each enumeration re-reads IsSelected; callers that
                // need a fixed set must copy it.
                return (IEnumerable<UIMediaDrawing>) Drawings.Where(d => d.IsSelected);
            }
        }

        public event RoutedEventHandler SelectioChanged
        {
            add
            {
                AddHandler(SelectionChangedEvent, value);
            }
            remove
            {
                RemoveHandler(SelectionChangedEvent, value);
            }
        }

        /// <summary>
        /// Helper visuals added here are drawn above both the drawings and the text-editing
        /// visuals, because they are the last children.
        /// </summary>
        protected internal VisualCollection InternalGraphics
        {
            get
            {
                return _internalGraphics;
            }
        }

        /// <summary>
        /// Must agree with GetVisualChild: the stored drawings, plus one editing visual for each
        /// text-capable drawing whose IsEditing is true, plus the internal graphics. Example: 3
        /// drawings, 1 being edited and 2 helper visuals give 6.
        /// </summary>
        protected override int VisualChildrenCount
        {
            get
            {
                int count = _drawings.Count;
                if (Drawings != null)
                {
                    count += Drawings.OfType<IMediaTextSupport>().Count(d => d.IsEditing);
                }
                count += _internalGraphics.Count;
                return count;
            }
        }

        /// <summary>
        /// Empties the bound collection itself, so anything else holding the same collection sees
        /// it cleared.
        /// </summary>
        public void Clear()
        {
            Drawings.Clear();
        }

        public void SelectAll()
        {
            if (Drawings == null)
            {
                return;
            }
            HelperFunctions.SelectAll(this);
            // The message is tagged with ScopeId to identify the scope whose selection changed.
            _messenger.PublishInContext(new DrawingsMsg.OnDrawingsSelectionChangedMessage(ScopeId));
        }

        public void UnselectAll()
        {
            if (Drawings == null)
            {
                return;
            }
            HelperFunctions.UnselectAll(this);
            _messenger.PublishInContext(new DrawingsMsg.OnDrawingsSelectionChangedMessage(ScopeId));
        }

        public void Delete()
        {
            if (Drawings == null)
            {
                return;
            }
            // ToArray takes a snapshot of the selection, so the message holds a fixed set even if
            // the flags change later.
            UIMediaDrawing[] selectedDrawings = Drawings.Where(d => d.IsSelected).ToArray();
            if (selectedDrawings.Length <= 0)
            {
                return;
            }
            // Removal is requested by message rather than done here, and the current tool is sent
            // along with the drawings.
            _messenger.PublishInContext(new DrawingsMsg.DoRemoveDrawingsMessage(ScopeId, DrawingTool, selectedDrawings));

            // Recomputes MaxAddedSequence from the visuals present at this moment.
            EnumerateSequences();
        }

        private void DrawingCanvas_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DrawingTool.None, the default, has no entry in _tools, so the click is ignored.
            if (!_tools.ContainsKey(DrawingTool) || _tools[DrawingTool] == null)
            {
                return;
            }
            // Takes keyboard focus on any press that reaches this point, whatever the button.
            Focus();
            switch (e.ChangedButton)
            {
                    // left button - do tool actions
                case MouseButton.Left:
                    {
                        // Pause pairs with the Resume in DrawingCanvas_MouseUp, bracketing the
                        // tool's action from press to release.
                        _undoManager.Pause();
                        // A double click goes to text editing, and the tool never sees this second
                        // press.
                        if (e.ClickCount == 2)
                        {
                            HandleDoubleClick(e);
                            return;
                        }
                        // Refreshes MaxAddedSequence first, so the sequence tool sees the current
                        // highest id.
                        if (DrawingTool == DrawingTool.Sequence)
                        {
                            EnumerateSequences();
                        }
                        _tools[DrawingTool].OnMouseDown(this, e);
                    }
                    break;
                case MouseButton.Right:
                    break;
            }
        }

        private void DrawingCanvas_MouseMove(object sender, MouseEventArgs e)
        {
            if (!_tools.ContainsKey(DrawingTool) || _tools[DrawingTool] == null)
            {
                return;
            }
            // The tool tracks moves only while the middle and right buttons are up; otherwise the
            // cursor is reset to the default.
            if (e.MiddleButton == MouseButtonState.Released && e.RightButton == MouseButtonState.Released)
            {
                _tools[DrawingTool].OnMouseMove(this, e);
            }
            else
            {
                Cursor = HelperFunctions.DefaultCursor;
            }
        }

        private void DrawingCanvas_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (!_tools.ContainsKey(DrawingTool) || _tools[DrawingTool] == null)
            {
                return;
            }
            switch (e.ChangedButton)
            {
                    // left button - do tool actions
                case MouseButton.Left:
                    // The tool finishes its action before the undo manager resumes.
                    _tools[DrawingTool].OnMouseUp(this, e);
                    _undoManager.Resume();
                    break;
                case MouseButton.Right:
                    break;
            }
        }

        private void DrawingCanvas_Loaded(object sender, RoutedEventArgs e)
        {
            Focusable = true;
        }

        private void DrawingCanvas_LostMouseCapture(object sender, MouseEventArgs e)
        {
            // Losing mouse capture cancels only a crop operation; other tools are left as they
            // are.
            CancelCurrentCropOperation();
        }

        /// <summary>
        /// Entry point for the cancel command: during a captured drag it undoes the in-progress
        /// step, and with no capture it just switches back to the Pointer tool.
        /// </summary>
        public void OnCancelCurrentOperation()
        {
            if (Drawings == null)
            {
                return;
            }
            if (IsMouseCaptured)
            {
                CancelCurrentOperation();
            }
            else
            {
                DrawingTool = DrawingTool.Pointer;
            }
        }

        private void CancelCurrentOperation()
        {
            // remove current selection rectangle and drown shape
            if (DrawingTool == DrawingTool.Pointer || DrawingTool == DrawingTool.Crop)
            {
                // Removes only the last helper visual, and only if it is a selection rectangle, so
                // other helper graphics stay.
                if (InternalGraphics.Count > 0 && InternalGraphics[InternalGraphics.Count - 1] is UIMediaDrawingSelectionRectangle)
                {
                    InternalGraphics.RemoveAt(InternalGraphics.Count - 1);
                }
            }
            else if (DrawingTool > DrawingTool.Pointer && DrawingTool < DrawingTool.Sequence && _lastDrownObject != null)
            {
                // The range test relies on the numeric order of the DrawingTool enum: values
                // strictly between Pointer and Sequence count as shape tools whose half-drawn
                // object is removed.
                Drawings.Remove(_lastDrownObject);
            }

            // Setting Pointer runs OnDrawingToolChanged, which lets the pointer tool set its
            // cursor; the last line then sets the default cursor anyway.
            DrawingTool = DrawingTool.Pointer;
            ReleaseMouseCapture();
            Cursor = HelperFunctions.DefaultCursor;
        }

        /// <summary>
        /// The same cleanup as CancelCurrentOperation, limited to the Crop tool; with any other
        /// tool nothing happens.
        /// </summary>
        private void CancelCurrentCropOperation()
        {
            // remove current selection rectangle and drown shape
            if (DrawingTool == DrawingTool.Crop)
            {
                if (InternalGraphics.Count > 0 &&
                    InternalGraphics[InternalGraphics.Count - 1] is UIMediaDrawingSelectionRectangle)
                {
                    InternalGraphics.RemoveAt(InternalGraphics.Count - 1);
                }

                DrawingTool = DrawingTool.Pointer;
                ReleaseMouseCapture();
                Cursor = HelperFunctions.DefaultCursor;
            }
        }

        private void HandleDoubleClick(MouseButtonEventArgs e)
        {
            Point point = e.GetPosition(this);

            // Searches from the end of Drawings, so the last-added shape under the point wins;
            // only that one starts editing.
            foreach (UIMediaDrawingShape d in Drawings.OfType<UIMediaDrawingShape>().Reverse().Where(d => d.Contains(point)))
            {
                // text handling
                d.StartEditing(this);
                return;
            }
        }

        /// <summary>
        /// The index layout matches VisualChildrenCount: stored drawings, then editing visuals of
        /// text drawings, then internal graphics. Example with 3 drawings, 1 being edited and 2
        /// helper visuals: index 4 becomes 1 after subtracting 3, is not below 1, becomes 0 after
        /// subtracting 1, and returns _internalGraphics[0].
        /// </summary>
        protected override Visual GetVisualChild(int index)
        {
            if (index < 0)
            {
                throw new ArgumentOutOfRangeException("index");
            }
            if (index >= 0 && index < _drawings.Count)
            {
                return _drawings[index];
            }

            // search for visuals for drawings
            IMediaTextSupport[] drawingVisuals = Drawings.OfType<IMediaTextSupport>().Where(d => d.IsEditing).ToArray();
            // Moves the index past the stored drawings; the editing list is rebuilt on every call,
            // so its order follows Drawings.
            index -= _drawings.Count;
            if (index < drawingVisuals.Length)
            {
                return drawingVisuals[index].EditingVisual;
            }

            // search for internal graphics
            index -= drawingVisuals.Length;
            if (index < _internalGraphics.Count)
            {
                return _internalGraphics[index];
            }

            throw new ArgumentOutOfRangeException("index");
        }

        protected void EnumerateSequences()
        {
            // The nullable cast makes an empty set give null, which falls back to 0. Example:
            // sequence ids 2 and 5 give 5.
            MaxAddedSequence = _drawings.OfType<UIMediaDrawingSequence>().Select(s => (int?)s.SequenceId).Max() ?? 0;
        }

        protected void OnDrawingToolChanged(DrawingTool oldValue, DrawingTool newValue)
        {
            // Looks up the new tool directly, so any value assigned needs an entry in _tools; None
            // has none.
            _tools[newValue].SetCursor(this);
        }

        /// <summary>
        /// Drops the old visuals and helper graphics, detaches the old synchronizer and binds a new
        /// one. It then gives each drawing that supports an image the current ImageSource, redraws
        /// every drawing and recomputes MaxAddedSequence. A null collection leaves the canvas with
        /// no drawing visuals.
        /// </summary>
        private void OnDrawingsChanged(ObservableCollection<UIMediaDrawing> oldValue, ObservableCollection<UIMediaDrawing> newValue)
        {
            _drawings.Clear();
            _internalGraphics.Clear();

            if (_synchronizer != null)
            {
                _synchronizer.Unsynch();
            }

            _synchronizer = newValue == null ? null : new VisualCollectionSynchronizer(_drawings, newValue);

            if (newValue != null)
            {
                foreach (UIMediaDrawing d in newValue)
                {
                    if (d is IMediaImageSourceSupport)
                    {
                        ((IMediaImageSourceSupport) d).ImageSource = ImageSource;
                    }
                    d.ReDraw();
                }

                EnumerateSequences();
            }
        }

        private void OnDrawingDefaultsChanged(UIMediaDrawingDefaultParams oldValue, UIMediaDrawingDefaultParams newValue)
        {

        }

        /// <summary>
        /// Raises the bubbling SelectionChanged event from this canvas.
        /// </summary>
        protected void RaiseSelectionChanged()
        {
            var objectArg = new RoutedEventArgs(SelectionChangedEvent);
            RaiseEvent(objectArg);
        }

        private void OnImageSourceChanged(ImageSource newValue)
        {
            if (Drawings != null)
            {
                foreach (var c in Drawings.OfType<IMediaImageSourceSupport>())
                {
                    // The cast back to UIMediaDrawing holds because every item comes from the
                    // Drawings collection.
                    c.ImageSource = newValue;
                    ((UIMediaDrawing) c).ReDraw();
                }
            }
        }

        private void OnScopeIdChanged(Guid oldValue, Guid newValue)
        {
            // Every tool gets the canvas's current scope id.
            foreach (Tool tool in _tools.Values)
            {
                tool.ScopeId = ScopeId;
            }
        }

        /// <summary>
        /// Maps "Up", "Down", "Left" or "Right" to a one-unit vector; for example, "Left" gives
        /// (-1, 0). Any other string leaves (0, 0), which is still published if any drawing
        /// qualifies. Only drawings that are selected and have IsArrangable set are moved,
        /// identified by their Id.
        /// </summary>
        public void MoveSelection(string moveDirection)
        {
            Point moveVector = default(Point);
            switch (moveDirection)
            {
                case "Up":
                    moveVector.Y = -1;
                    break;
                case "Down":
                    moveVector.Y = 1;
                    break;
                case "Right":
                    moveVector.X = 1;
                    break;
                case "Left":
                    moveVector.X = -1;
                    break;
            }
            if (Drawings == null || Drawings.Count == 0)
            {
                return;
            }
            Guid[] selectedDrawingds = Drawings.Where(d => d.IsSelected && d.IsArrangable).Select(d => d.Id).ToArray();
            if (selectedDrawingds.Length == 0)
            {
                return;
            }
            _messenger.PublishInContext(new DrawingsMsg.DoRepositionDrawingsMessage(ScopeId, selectedDrawingds, moveVector));
        }
    }
}
