/*
 * Hosts an interactive drawing layer on a WPF Canvas. A bound ObservableCollection of GraphicsBase
 * items is mirrored into a VisualCollection, and the canvas renders that collection as its visual
 * children, followed by the editing visuals of text items being edited and then internal overlay
 * graphics. Mouse input goes to the Tool registered for the current DrawingTool value, and
 * left-button drawing pauses the undo manager on press and resumes it on release. Delete and
 * arrange are not applied here but published as messages through the resolved IMessenger, and
 * subscribed messages update sequence numbering and selection state. FontOptions and ShapeOptions
 * models work in both directions: selection changes copy values into them with change handling
 * suppressed, and edits to them are pushed back to the selected items.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Bobasoft;
using Bobasoft.Presentation;
using SOLVARIO.Controls.DrawingTools;
using static SOLVARIO.Core.Messages.Document;
using static SOLVARIO.Core.Messages.Drawings;
using SOLVARIO.Core.Messaging;
using SOLVARIO.Core.UndoManager;
using DrawingTool = SOLVARIO.UI.Drawing.DrawingTool;

namespace SOLVARIO.Controls
{
    public class DrawingCanvas : Canvas
    {
        #region Fields

        /// <summary>
        /// Visual children that mirror the bound Drawings collection. The current _synchronizer
        /// keeps them in step, and they are rebuilt whenever Drawings is replaced. They form the
        /// first block of indices in GetVisualChild.
        /// </summary>
        private readonly VisualCollection _drawings;
        /// <summary>
        /// Overlay visuals that are not part of Drawings, such as GraphicsSelectionRectangle. They
        /// come last in visual child order, so they render above drawings and editing visuals.
        /// </summary>
        private readonly VisualCollection _internalGraphics;
        /// <summary>
        /// Replaced in OnDrawingsChanged. The previous instance is unsynched first, so the old
        /// collection no longer feeds _drawings.
        /// </summary>
        private VisualCollectionSynchronizer _synchronizer;
        /// <summary>
        /// Resolved from the IoC container in the constructor. It stays null in design mode or when
        /// resolution throws.
        /// </summary>
        private readonly IMessenger _messenger;
        private readonly IUndoManager _undoManager;
        /// <summary>
        /// Highest SequenceId among GraphicsSequence visuals, or 0 when there are none. It is
        /// recomputed by EnumerateSequences whenever drawings are replaced or removed.
        /// </summary>
        internal int MaxAddedSequence;

        /// <summary>
        /// One Tool per DrawingTool value. The mouse handlers look up the current value here and
        /// ignore input when it has no entry.
        /// </summary>
        private readonly Dictionary<DrawingTool, Tool> _tools;
        /// <summary>
        /// Same instance as the Text entry in _tools.
        /// </summary>
        private readonly ToolText _toolText;
        private ContextMenu contextMenu;
        /// <summary>
        /// Set while SelectionChanged copies values from the selection into ShapeOptions or
        /// FontOptions. This stops the resulting PropertyChanged events from being written back
        /// onto every selected item.
        /// </summary>
        private bool _suppressShapeChanges;
        private bool _suppressFontChanges;
        /// <summary>
        /// Read by CancelCurrentOperation, which removes it from Drawings when a tool whose value
        /// lies between Pointer and Crop is cancelled while the mouse is captured.
        /// </summary>
        internal GraphicsBase _lastDrownObject;

        #endregion Fields

        #region Construction

        /// <summary>
        /// Creates both visual collections with this canvas as their parent, registers the tools
        /// and hooks the mouse events. Outside design mode it also resolves the messenger and undo
        /// manager and subscribes to drawing messages.
        /// </summary>
        public DrawingCanvas()
        {
            _drawings = new VisualCollection(this);
            _internalGraphics = new VisualCollection(this);

            // one instance of any tool
            _tools = new Dictionary<DrawingTool, Tool>();
            _tools[DrawingTool.Pointer]          = new ToolPointer();
            _tools[DrawingTool.Rectangle]        = new ToolRectangle();
            _tools[DrawingTool.Ellipse]          = new ToolEllipse();
            _tools[DrawingTool.Line]             = new ToolLine();
            // Arrow and Line are separate ToolLine instances, and Highlight and Rectangle are
            // separate ToolRectangle instances. The DrawingTool key, not the tool class, tells
            // them apart.
            _tools[DrawingTool.Arrow]            = new ToolLine();
            _tools[DrawingTool.PolyLine]         = new ToolPolyLine();
            _tools[DrawingTool.RoundedRectangle] = new ToolRoundedRectangle();
            _tools[DrawingTool.Highlight]        = new ToolRectangle();
            _tools[DrawingTool.Sequence]         = new ToolSequence();
            _tools[DrawingTool.Crop]             = new ToolCrop();
            _toolText                            = new ToolText();
            _tools[DrawingTool.Text]             = _toolText;
            _tools[DrawingTool.Blur]             = new ToolBlur();

            // Suppresses the dashed focus rectangle WPF would draw when MouseDown gives the canvas
            // keyboard focus.
            FocusVisualStyle = null;

            Loaded += DrawingCanvas_Loaded;
            MouseDown += DrawingCanvas_MouseDown;
            MouseMove += DrawingCanvas_MouseMove;
            MouseUp += DrawingCanvas_MouseUp;
            LostMouseCapture += DrawingCanvas_LostMouseCapture;
            // Design surfaces skip service resolution and message subscription entirely.
            if (!ClientEnvironment.IsInDesignMode)
            {
                try
                {
                    _messenger = IoC.Resolve<IMessenger>();
                    _undoManager = IoC.Resolve<IUndoManager>();
                    Subscribe();
                }
                catch (Exception) {}
            }
        }

        #endregion Construction

        #region Public Properties

        /// <summary>
        /// Pushed into every IImageSourceSupport drawing when it changes, and again into each
        /// drawing when Drawings is replaced.
        /// </summary>
        [Category("Common")] public ImageSource ImageSource
        {
            get { return (ImageSource) GetValue(ImageSourceProperty); }
            set { SetValue(ImageSourceProperty, value); }
        }

        /// <summary>
        /// Defaults to DrawingTool.None, which has no entry in _tools. Changing it calls
        /// OnDrawingToolChanged, which asks the new tool to set the cursor.
        /// </summary>
        [Category("Common"), Description("Gets or sets drawing tool")]
        public DrawingTool DrawingTool
        {
            get { return (DrawingTool) GetValue(DrawingToolProperty); }
            set { SetValue(DrawingToolProperty, value); }
        }

        /// <summary>
        /// The collection of document drawings. Replacing it rebuilds the visual children. It may
        /// be null, and most public members return early in that case.
        /// </summary>
        [Category("Common")] public ObservableCollection<GraphicsBase> Drawings
        {
            get { return (ObservableCollection<GraphicsBase>) GetValue(DrawingsProperty); }
            set { SetValue(DrawingsProperty, value); }
        }

        /// <summary>
        /// Defaults to 1. A change is applied to every drawing, and each drawing is then redrawn.
        /// </summary>
        [Category("Common")] public double ActualScale
        {
            get { return (double) GetValue(ActualScaleProperty); }
            set { SetValue(ActualScaleProperty, value); }
        }

        /// <summary>
        /// Swapping the model moves the PropertyChanged subscription to the new model and applies
        /// its full values to selected text items.
        /// </summary>
        [Category("Format")] public FontOptionsModel FontOptions
        {
            get { return (FontOptionsModel) GetValue(FontOptionsProperty); }
            set { SetValue(FontOptionsProperty, value); }
        }

        /// <summary>
        /// Swapping the model moves the PropertyChanged subscription to the new model and assigns
        /// its mapped options to every selected drawing.
        /// </summary>
        [Category("Format")] public ShapeOptionsModel ShapeOptions
        {
            get { return (ShapeOptionsModel) GetValue(ShapeOptionsProperty); }
            set { SetValue(ShapeOptionsProperty, value); }
        }

        /// <summary>
        /// Returns null instead of throwing for an index outside 0..Count-1; for example, this[-1]
        /// and this[Drawings.Count] both give null. Drawings must not be null.
        /// </summary>
        internal GraphicsBase this[int index]
        {
            get { return index >= 0 && index < Drawings.Count ? Drawings[index] : null; }
        }

        /// <summary>
        /// Returns 0 when Drawings is null. Otherwise it counts the items whose IsSelected is true,
        /// evaluated afresh on each read.
        /// </summary>
        internal int SelectionCount
        {
            get { return Drawings == null ? 0 : Drawings.Count(d => d.IsSelected); }
        }

        /// <summary>
        /// A lazy query over Drawings. A caller that changes drawings while looping should snapshot
        /// it with ToArray, as MoveSelection does.
        /// </summary>
        public IEnumerable<GraphicsBase> Selection
        {
            get { return Drawings == null ? Enumerable.Empty<GraphicsBase>() : Drawings.Where(d => d.IsSelected); }
        }

        #endregion Public Properties

        #region Events

        /// <summary>
        /// Wraps the bubbling SelectionChangedEvent routed event, which RaiseSelectionChanged
        /// raises.
        /// </summary>
        public event RoutedEventHandler SelectioChanged
        {
            add { AddHandler(SelectionChangedEvent, value); }
            remove { RemoveHandler(SelectionChangedEvent, value); }
        }

        #endregion

        #region Public Methods

        public void Draw(DrawingContext drawingContext)
        {
            Draw(drawingContext, false);
        }

        /// <summary>
        /// Iterates the visual mirror _drawings, not Drawings. When withSelection is false, each
        /// drawing's IsSelected is cleared for its own Draw call and then restored. The output
        /// therefore leaves out selection decoration while the selection state is kept. A
        /// selection-changed message is published afterwards.
        /// </summary>
        public void Draw(DrawingContext drawingContext, bool withSelection)
        {
            // Holds one drawing's saved IsSelected at a time. It is read only when withSelection
            // is false.
            var tmp = false;
            foreach (GraphicsBase drawing in _drawings)
            {
                if(!withSelection)
                {
                    tmp = drawing.IsSelected;
                    drawing.IsSelected = false;
                }
                drawing.Draw(drawingContext);
                if (!withSelection)
                {
                    drawing.IsSelected = tmp;
                }
            }
            _messenger.Publish("msg.drawings.selectionchanged", new SelectionChangedMessage());
        }

        /// <summary>
        /// Clears the bound collection directly and publishes no removal message, unlike Delete.
        /// </summary>
        public void Clear()
        {
            Drawings.Clear();
        }

        /// <summary>
        /// Returns early without a bound collection. Otherwise it selects every drawing and
        /// publishes a selection-changed message, which this canvas's own SelectionChanged handler
        /// also receives through its subscription.
        /// </summary>
        public void SelectAll()
        {
            if (Drawings == null)
                return;
            HelperFunctions.SelectAll(this);
            _messenger.Publish("msg.drawings.selectionchanged", new SelectionChangedMessage());
        }

        public void UnselectAll()
        {
            if (Drawings == null)
                return;
            HelperFunctions.UnselectAll(this);
            _messenger.Publish("msg.drawings.selectionchanged", new SelectionChangedMessage());
        }

        /// <summary>
        /// Removes nothing itself. Selected drawings are snapshotted with ToArray and published,
        /// with the current DrawingTool, under the doremovedrawings name. The selection-changed
        /// message goes out even when nothing was selected.
        /// </summary>
        public void Delete()
        {
            if (Drawings == null)
                return;
            var toRemove = Drawings.Where(d => d.IsSelected).ToArray();
            if (toRemove.Length > 0)
            {
                _messenger.Publish("msg.drawings.doremovedrawings",
                                   new DoRemoveDrawingsMessage(DrawingTool, toRemove));
            } 
            _messenger.Publish("msg.drawings.selectionchanged", new SelectionChangedMessage());
        }

        /// <summary>
        /// Includes only selected drawings that implement IShapeSupport and report ArrangeSupport.
        /// The message carries their Ids and is published even when the array is empty.
        /// </summary>
        public void MoveToFront()
        {
            if (Drawings == null)
                return;
            // OfType<GraphicsBase> casts back from the interface to reach Id. For example, a
            // selected rectangle and text item where only the rectangle reports ArrangeSupport
            // yield a single Id.
            var ids = Drawings.Where(d => d.IsSelected).OfType<IShapeSupport>().Where(d => d.ArrangeSupport).OfType<GraphicsBase>().Select(d => d.Id).ToArray();
            _messenger.Publish("msg.drawings.dodrawingsarrange",
                               new DoDrawingsArrangeMessage(ids,
                                                            DoDrawingsArrangeMessage.ArrangeAction.BringToFront));
        }

        /// <summary>
        /// Same filter as MoveToFront, but publishes SendToBack for the collected Ids.
        /// </summary>
        public void MoveToBack()
        {
            if (Drawings == null)
                return;
            var ids = Drawings.Where(d => d.IsSelected).OfType<IShapeSupport>().Where(d => d.ArrangeSupport).OfType<GraphicsBase>().Select(d => d.Id).ToArray();
            _messenger.Publish("msg.drawings.dodrawingsarrange",
                               new DoDrawingsArrangeMessage(ids,
                                                            DoDrawingsArrangeMessage.ArrangeAction.SendToBack));
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// A left press focuses the canvas, pauses the undo manager, and then either starts
        /// double-click editing or forwards to the tool's OnMouseDown. A right press goes to
        /// ShowContextMenu, and other buttons are ignored.
        /// </summary>
        private void DrawingCanvas_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Ignores input for DrawingTool values without a registered tool, such as the default
            // None.
            if (!_tools.ContainsKey(DrawingTool) || _tools[DrawingTool] == null)
                return;

            // otherwise the key input wont get to us, because when starting editing in OnMouseDoenUp we would be focused
            Focus();

            // The Pause below is balanced by Resume in MouseUp, which runs only for a left-button
            // release. Both presses of a double-click pause.
            if (e.ChangedButton == MouseButton.Left)
            {
                // dont repeat any action whilst drawing
                _undoManager.Pause();

                // The second press of a double-click bypasses the tool, so it does not begin
                // another shape. HandleDoubleClick starts text editing instead.
                if (e.ClickCount == 2)
                {
                    HandleDoubleClick(e);
                }
                else
                {
                    _tools[DrawingTool].OnMouseDown(this, e);
                }
            }
            else if (e.ChangedButton == MouseButton.Right)
            {
                ShowContextMenu(e);
            }
        }

        /// <summary>
        /// The tool receives moves only while neither the middle nor the right button is held,
        /// including moves with no button down. During middle or right drags the cursor is reset to
        /// the default.
        /// </summary>
        private void DrawingCanvas_MouseMove(object sender, MouseEventArgs e)
        {
            if (!_tools.ContainsKey(DrawingTool) || _tools[DrawingTool] == null)
                return;
            if (e.MiddleButton != MouseButtonState.Pressed && e.RightButton != MouseButtonState.Pressed)
            {
                _tools[DrawingTool].OnMouseMove(this, e);
            }
            else
            {
                Cursor = HelperFunctions.DefaultCursor;
            }
        }

        /// <summary>
        /// Only a left-button release reaches the tool. Undo recording resumes after the tool's
        /// OnMouseUp, so whatever the tool does on release still happens while paused.
        /// </summary>
        private void DrawingCanvas_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (!_tools.ContainsKey(DrawingTool) || _tools[DrawingTool] == null)
                return;
            if (e.ChangedButton == MouseButton.Left)
            {
                _tools[DrawingTool].OnMouseUp(this, e);
                // do not repeat any action whilst drawing
                _undoManager.Resume();
            }
        }

        /// <summary>
        /// Focusable is set once loaded, so the Focus call in MouseDown can give the canvas
        /// keyboard focus.
        /// </summary>
        private void DrawingCanvas_Loaded(object sender, RoutedEventArgs e)
        {
            Focusable = true;
        }

        /// <summary>
        /// Losing mouse capture aborts only a crop in progress; every other tool is left as it is.
        /// </summary>
        private void DrawingCanvas_LostMouseCapture(object sender, MouseEventArgs e)
        {
            CancelCurrentCropOperation();
        }

        /// <summary>
        /// Cancels in two stages. While the mouse is captured, an operation is in progress and is
        /// undone. Otherwise the tool simply reverts to Pointer.
        /// </summary>
        public void OnCancelCurrentOperation()
        {
            if (Drawings == null)
                return;
            if (IsMouseCaptured)
            {
                CancelCurrentOperation();
            }
            else
            {
                DrawingTool = DrawingTool.Pointer;
            }
        }

        private void ShowContextMenu(MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// For Pointer and Crop, the in-progress overlay is removed if it is the last internal
        /// graphic. For tools whose values lie strictly between Pointer and Crop, the drawing being
        /// created is removed from Drawings. Tool, capture and cursor are then reset. The range
        /// test depends on the declared order of DrawingTool values, so any value placed between
        /// Pointer and Crop falls into the second branch.
        /// </summary>
        private void CancelCurrentOperation()
        {
            if (DrawingTool == DrawingTool.Pointer || DrawingTool == DrawingTool.Crop)
            {
                // Only the last overlay is checked, so a selection rectangle lying below another
                // internal graphic stays in place.
                if (InternalGraphics.Count > 0 &&
                    InternalGraphics[InternalGraphics.Count - 1] is GraphicsSelectionRectangle)
                {
                    InternalGraphics.RemoveAt(InternalGraphics.Count - 1);
                }
            }
            else if (DrawingTool > DrawingTool.Pointer && DrawingTool < DrawingTool.Crop && _lastDrownObject != null)
            {
                Drawings.Remove(_lastDrownObject);
            }
            // Switching to Pointer lets that tool set its cursor, and the default cursor
            // assignment below then replaces it.
            DrawingTool = DrawingTool.Pointer;
            ReleaseMouseCapture();
            Cursor = HelperFunctions.DefaultCursor;
        }

        /// <summary>
        /// A crop-only version of CancelCurrentOperation. It does nothing for any other tool.
        /// </summary>
        private void CancelCurrentCropOperation()
        {
            if (DrawingTool == DrawingTool.Crop)
            {
                if (InternalGraphics.Count > 0 &&
                    InternalGraphics[InternalGraphics.Count - 1] is GraphicsSelectionRectangle)
                {
                    InternalGraphics.RemoveAt(InternalGraphics.Count - 1);
                }

                DrawingTool = DrawingTool.Pointer;
                ReleaseMouseCapture();
                Cursor = HelperFunctions.DefaultCursor;
            } 
        }

        /// <summary>
        /// Reverse walks from the last rectangle-based drawing in Drawings order toward the first.
        /// The break stops after the first hit, so only the last matching item under the point
        /// enters editing. Drawings must not be null.
        /// </summary>
        private void HandleDoubleClick(MouseButtonEventArgs e)
        {
            // Start editing when double-clicked inside a rectangle.
            Point point = e.GetPosition(this);

            // Do a hit-test to find the GraphicsRectangle.
            foreach(var item in Drawings.OfType<GraphicsRectangleBase>().Reverse().Where(d => d.Contains(point)))
            {
                // Put this GraphicsRectangle into "editing" mode.
                item.StartEditing(this);
                break;
            }
        }

        /// <summary>
        /// The index space is three consecutive blocks, matching VisualChildrenCount: _drawings,
        /// then the EditingVisual of each ITextSupport in Drawings with IsEditing set, then
        /// _internalGraphics. Example with 5 drawings, 1 editing text and 2 overlays: index 5 gives
        /// the editing visual, 6 gives _internalGraphics[0], and 8 throws.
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
            // The editing list is rebuilt on each call in Drawings order, so it must count the
            // same items as VisualChildrenCount does.
            ITextSupport[] textSupports = Drawings.OfType<ITextSupport>().Where(d => d.IsEditing).ToArray();
            index -= _drawings.Count;
            if (index < textSupports.Length)
            {
                return textSupports[index].EditingVisual;
            }
            index -= textSupports.Length;
            if (index < _internalGraphics.Count)
            {
                return _internalGraphics[index];
            }
            throw new ArgumentOutOfRangeException("index");
        }

        #endregion Private Methods

        #region Protected Methods

        /// <summary>
        /// Called from the constructor once both services resolve. It registers handlers for the
        /// reposition, removal and selection-change message names, each with its payload type.
        /// </summary>
        protected void Subscribe()
        {
            _messenger.Subscribe<DoRepositionDrawingsMessage>(this, "msg.drawings.dorepositiondrawings", DoRepositionDrawings);
            _messenger.Subscribe<DrawingsChangedMessage>(this, "msg.drawings.drawingsremoved", DrawingsRemoved);
            _messenger.Subscribe<SelectionChangedMessage>(this, "msg.drawings.selectionchanged", SelectionChanged);
        }

        /// <summary>
        /// Recomputes the editor models from the current selection. Font values come only from the
        /// first selected ITextSupport. With two text items of sizes 12 and 20 selected,
        /// FontOptions shows the size of whichever comes first in Drawings. Each applicability flag
        /// is true if any selected item supports that feature. The parameter is not read, so
        /// DrawingsRemoved passes null.
        /// </summary>
        private void SelectionChanged(SelectionChangedMessage e)
        {
            if (FontOptions != null)
            {
                // Suppression keeps each property copy below from triggering OnFontOptionsChanged
                // and rewriting every selected item with the first item's values.
                _suppressFontChanges = true;
                var textSupported = Selection.OfType<ITextSupport>().ToArray();
                // With no selected text item, IsApplyable becomes false and the remaining font
                // values keep their previous contents.
                FontOptions.IsApplyable = textSupported.Any(t => t.Applyable);
                if (textSupported.Length > 0)
                {
                    var fontOptions = textSupported[0].FontOptions;
                    FontOptions.TextAlignment = fontOptions.TextAlignment;
                    FontOptions.Size = fontOptions.Size;
                    FontOptions.Style = fontOptions.Style;
                    FontOptions.Stretch = fontOptions.Stretch;
                    FontOptions.Color = fontOptions.Color;
                    FontOptions.TextDecorations = fontOptions.TextDecorations;
                    FontOptions.FontFamily = fontOptions.FontFamily;
                    FontOptions.Weight = fontOptions.Weight;
                }
                _suppressFontChanges = false;
            }
            if(ShapeOptions != null)
            {
                _suppressShapeChanges = true;
                // Shape option values are not copied from the selection; only the flags that
                // enable each editor section are set.
                var shapeSupported = Selection.OfType<IShapeSupport>().ToArray();
                ShapeOptions.IsApplyable = shapeSupported.Any(s => s.Applyable);
                ShapeOptions.IsArrowApplyable = shapeSupported.Any(s => s.ArrowSupport);
                ShapeOptions.IsDashApplyable = shapeSupported.Any(s => s.DashSupport);
                ShapeOptions.IsEffectApplyable = shapeSupported.Any(s => s.EffectSupport);
                ShapeOptions.IsFillApplyable = shapeSupported.Any(s => s.FillSupport);
                ShapeOptions.IsOutlineApplyable = shapeSupported.Any(s => s.OutlineSupport);
                ShapeOptions.IsArrangeApplyable = shapeSupported.Any(s => s.ArrangeSupport);
                _suppressShapeChanges = false;
            }
        }

        /// <summary>
        /// A removal can take away the highest sequence number, so MaxAddedSequence is recomputed
        /// before the editor models are refreshed.
        /// </summary>
        private void DrawingsRemoved(DrawingsChangedMessage e)
        {
            EnumerateSequences();
            SelectionChanged(null);
        }

        /// <summary>
        /// Reads the visual mirror _drawings. Casting to int? makes Max return null for no
        /// sequences instead of throwing, and ?? turns that into 0. Sequences numbered 1, 2 and 4
        /// give 4; none give 0.
        /// </summary>
        protected void EnumerateSequences()
        {
            MaxAddedSequence = _drawings.OfType<GraphicsSequence>().Select(s => (int?) s.SequenceId).Max() ?? 0;
        }

        /// <summary>
        /// The new tool sets the canvas cursor; oldValue is not used.
        /// </summary>
        protected void OnDrawingToolChanged(DrawingTool oldValue, DrawingTool newValue)
        {
            _tools[newValue].SetCursor(this);
        }

        /// <summary>
        /// Applies the new scale to every drawing and redraws it. When Drawings is null,
        /// OnDrawingsChanged later applies whatever scale is current at that point.
        /// </summary>
        protected void OnActualScaleChanged(double oldValue, double newValue)
        {
            if (Drawings == null)
                return;
            var scale = newValue;
            foreach (GraphicsBase drawing in Drawings)
            {
                drawing.ActualScale = scale;
                drawing.RefreshDrawing();
            }
        }

        /// <summary>
        /// Both visual collections are emptied, so any overlay is dropped as well. The old
        /// synchronizer is detached, and a new one links _drawings to the new collection. Each
        /// drawing already in it receives the current ImageSource and ActualScale, since these may
        /// have changed while it was detached, and is redrawn. Sequence numbering is then
        /// recomputed.
        /// </summary>
        private void OnDrawingsChanged(ObservableCollection<GraphicsBase> oldValue,
                                       ObservableCollection<GraphicsBase> newValue)
        {
            _drawings.Clear();
            _internalGraphics.Clear();

            if (_synchronizer != null)
                _synchronizer.Unsynch();
            // A null newValue leaves no synchronizer, so _drawings stays empty until another
            // collection is set.
            _synchronizer = newValue == null ? null : new VisualCollectionSynchronizer(_drawings, newValue);

            if (newValue != null)
            {
                foreach (GraphicsBase drawing in newValue)
                {
                    // image sources
                    if (drawing is IImageSourceSupport)
                        ((IImageSourceSupport) drawing).ImageSource = ImageSource;

                    // scale changed while drawings were not present
                    drawing.ActualScale = ActualScale;

                    drawing.RefreshDrawing();
                }
                EnumerateSequences();

            }
        }

        /// <summary>
        /// Moves every drawing, selected or not, by the negated offset. An offset of (10, 5) shifts
        /// each drawing by (-10, -5).
        /// </summary>
        private void DoRepositionDrawings(DoRepositionDrawingsMessage e)
        {
            foreach (GraphicsBase drawing in Drawings)
            {
                drawing.Move(-e.Offset.X, -e.Offset.Y);
            }
        }

        /// <summary>
        /// A null e means a full apply: ShapeOptions.Map() builds one options object, which is
        /// assigned to every selected drawing. Otherwise only the named property is copied by
        /// reflection from the model to each selected drawing's own ShapeOptions, and that drawing
        /// is redrawn. Changes are ignored while SelectionChanged is filling the model.
        /// </summary>
        private void OnShapeOptionsChanged(object sender, PropertyChangedEventArgs e)
        {
            if (_suppressShapeChanges)
                return;
            if (ShapeOptions != null)
            {
                if (e == null)
                {
                    var shapeOptions = ShapeOptions.Map();
                    foreach (GraphicsBase graphic in Selection)
                    {
                        graphic.ShapeOptions = shapeOptions;
                    }
                }
                else
                {
                    // apply just one property
                    object value = typeof (ShapeOptionsModel).GetProperty(e.PropertyName).GetValue(ShapeOptions, null);
                    // The value is read through the model type but written through the
                    // ShapeOptions type, so the property names must match and the value types must
                    // be assignable. Model properties with no same-named ShapeOptions property
                    // stop the method here.
                    var prop = typeof (ShapeOptions).GetProperty(e.PropertyName);
                    if (prop == null)
                        return;
                    foreach (GraphicsBase graphic in Selection)
                    {
                        prop.SetValue(graphic.ShapeOptions, value, null);
                        graphic.RefreshDrawing();
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors the shape handler, but acts only on selected ITextSupport items and their
        /// FontOptions. It is ignored while SelectionChanged copies font values into the model.
        /// </summary>
        private void OnFontOptionsChanged(object sender, PropertyChangedEventArgs e)
        {
            if (_suppressFontChanges)
                return;
            if (FontOptions != null)
            {
                if (e == null)
                {
                    var fontOptions = FontOptions.Map();
                    foreach (ITextSupport textSupport in Selection.OfType<ITextSupport>())
                    {
                        textSupport.FontOptions = fontOptions;
                    }
                }
                else
                {
                    // apply just one property
                    object value = typeof (FontOptionsModel).GetProperty(e.PropertyName).GetValue(FontOptions, null);
                    // A model property with no same-named property on the FontOptions type ends
                    // the method before any item is touched.
                    var prop = typeof (FontOptions).GetProperty(e.PropertyName);
                    if (prop == null)
                        return;
                    foreach (ITextSupport textSupport in Selection.OfType<ITextSupport>())
                    {
                        // Each text item's FontOptions is changed in place. The cast for
                        // RefreshDrawing holds because Selection yields only GraphicsBase items.
                        prop.SetValue(textSupport.FontOptions, value, null);
                        ((GraphicsBase)textSupport).RefreshDrawing();
                    }
                }
            }
        }

        /// <summary>
        /// Moves the PropertyChanged handler from the old model to the new one, so only the bound
        /// model drives updates. It then runs a full apply with a null event; when the new model is
        /// null, that apply does nothing.
        /// </summary>
        private void OnShapeOptionsChanged(ShapeOptionsModel oldValue, ShapeOptionsModel newValue)
        {
            if (oldValue != null)
            {
                oldValue.PropertyChanged -= OnShapeOptionsChanged;
            }
            if (newValue != null)
            {
                newValue.PropertyChanged += OnShapeOptionsChanged;
            }
            // The cast picks the PropertyChanged overload, which avoids an ambiguous call to this
            // one.
            OnShapeOptionsChanged(null, (PropertyChangedEventArgs) null);
        }

        /// <summary>
        /// Same wiring as the shape version. The final full apply assigns the mapped font options
        /// to every selected text item.
        /// </summary>
        private void OnFontOptionsChanged(FontOptionsModel oldValue, FontOptionsModel newValue)
        {
            if (oldValue != null)
            {
                oldValue.PropertyChanged -= OnFontOptionsChanged;
            }
            if (newValue != null)
            {
                newValue.PropertyChanged += OnFontOptionsChanged;
            }
            OnFontOptionsChanged(null, (PropertyChangedEventArgs) null);
        }

        /// <summary>
        /// Raises the bubbling routed event from this canvas, so ancestors holding a
        /// SelectioChanged handler receive it.
        /// </summary>
        protected void RaiseSelectionChanged()
        {
            var newEventArgs = new RoutedEventArgs(SelectionChangedEvent);
            RaiseEvent(newEventArgs);
        }
        #endregion Protected Methods

        #region Dependency Properties

        /// <summary>
        /// The default None has no entry in _tools, so the canvas ignores mouse input until a tool
        /// is chosen.
        /// </summary>
        public static readonly DependencyProperty DrawingToolProperty
            = DependencyProperty.Register("DrawingTool", typeof (DrawingTool), typeof (DrawingCanvas),
                                          new PropertyMetadata(DrawingTool.None,
                                                               delegate(DependencyObject o,
                                                                        DependencyPropertyChangedEventArgs args)
                                                                   {
                                                                       ((DrawingCanvas) o).OnDrawingToolChanged(
                                                                           (DrawingTool) args.OldValue,
                                                                           (DrawingTool) args.NewValue);
                                                                   }));

        /// <summary>
        /// Defaults to a scale of 1. The callback forwards both old and new values to
        /// OnActualScaleChanged.
        /// </summary>
        public static readonly DependencyProperty ActualScaleProperty
            = DependencyProperty.Register("ActualScale", typeof (double), typeof (DrawingCanvas), new PropertyMetadata(1d,
                                                                                                                       delegate(
                                                                                                                           DependencyObject
                                                                                                                               o,
                                                                                                                           DependencyPropertyChangedEventArgs
                                                                                                                               args)
                                                                                                                           {
                                                                                                                               ((DrawingCanvas
                                                                                                                                     )
                                                                                                                                o)
                                                                                                                                   .OnActualScaleChanged
                                                                                                                                   ((double
                                                                                                                                     )
                                                                                                                                    args
                                                                                                                                        .
                                                                                                                                        OldValue,
                                                                                                                                    (double
                                                                                                                                     )
                                                                                                                                    args
                                                                                                                                        .
                                                                                                                                        NewValue);
                                                                                                                           }));

        /// <summary>
        /// Defaults to null. The change callback is what links the collection to the visual
        /// children.
        /// </summary>
        public static readonly DependencyProperty DrawingsProperty
            = DependencyProperty.Register("Drawings", typeof (ObservableCollection<GraphicsBase>),
                                          typeof (DrawingCanvas), new PropertyMetadata(null,
                                                                                       delegate(
                                                                                           DependencyObject o,
                                                                                           DependencyPropertyChangedEventArgs
                                                                                               args)
                                                                                       {
                                                                                           ((DrawingCanvas) o).
                                                                                               OnDrawingsChanged(
                                                                                                   (ObservableCollection
                                                                                                    <GraphicsBase>)
                                                                                                   args.OldValue,
                                                                                                   (ObservableCollection
                                                                                                    <GraphicsBase>)
                                                                                                   args.NewValue);
                                                                                       }));

        /// <summary>
        /// The change callback rewires PropertyChanged and applies the new model to the selection.
        /// </summary>
        public static readonly DependencyProperty ShapeOptionsProperty
            = DependencyProperty.Register("ShapeOptions", typeof (ShapeOptionsModel), typeof (DrawingCanvas),
                                          new PropertyMetadata(null,
                                                               delegate(DependencyObject o,
                                                                        DependencyPropertyChangedEventArgs args)
                                                                   {
                                                                       ((DrawingCanvas) o).OnShapeOptionsChanged(
                                                                           (ShapeOptionsModel) args.OldValue,
                                                                           (ShapeOptionsModel) args.NewValue);
                                                                   }));

        /// <summary>
        /// The change callback rewires PropertyChanged and applies the new model to selected text
        /// items.
        /// </summary>
        public static readonly DependencyProperty FontOptionsProperty
            = DependencyProperty.Register("FontOptions", typeof (FontOptionsModel), typeof (DrawingCanvas),
                                          new PropertyMetadata(null,
                                                               delegate(DependencyObject o,
                                                                        DependencyPropertyChangedEventArgs args)
                                                                   {
                                                                       ((DrawingCanvas) o).OnFontOptionsChanged(
                                                                           (FontOptionsModel) args.OldValue,
                                                                           (FontOptionsModel) args.NewValue);
                                                                   }));

        /// <summary>
        /// A bubbling routed event, exposed through the SelectioChanged CLR event.
        /// </summary>
        public static readonly RoutedEvent SelectionChangedEvent =
            EventManager.RegisterRoutedEvent("SelectionChanged", RoutingStrategy.Bubble,
                                             typeof (DependencyPropertyChangedEventHandler),
                                             typeof (DrawingCanvas));

        /// <summary>
        /// Only the new value is passed to OnImageSourceChanged.
        /// </summary>
        public static readonly DependencyProperty ImageSourceProperty
            = DependencyProperty.Register("ImageSource", typeof (ImageSource), typeof (DrawingCanvas), new PropertyMetadata(
                                                                                                                               null,
                                                                                                                               delegate
                                                                                                                               (DependencyObject
                                                                                                                                    o,
                                                                                                                                DependencyPropertyChangedEventArgs
                                                                                                                                    args)
                                                                                                                                   {
                                                                                                                                       ((DrawingCanvas
                                                                                                                                             )
                                                                                                                                        o).
                                                                                                                                           OnImageSourceChanged
                                                                                                                                           (
                                                                                                                                            (
                                                                                                                                             ImageSource
                                                                                                                                             )
                                                                                                                                            args
                                                                                                                                                .
                                                                                                                                                NewValue);
                                                                                                                                   }));
        /// <summary>
        /// Reachable within the assembly and from subclasses. Items added here render last, above
        /// drawings and editing visuals.
        /// </summary>
        protected internal VisualCollection InternalGraphics
        {
            get { return _internalGraphics; }
        }

        /// <summary>
        /// Pushes the new source to every IImageSourceSupport drawing and redraws it. When there is
        /// no Drawings collection, OnDrawingsChanged applies the value later.
        /// </summary>
        private void OnImageSourceChanged(ImageSource newValue)
        {
            if (Drawings != null)
            {
                foreach (IImageSourceSupport drawing in Drawings.OfType<IImageSourceSupport>())
                {
                    drawing.ImageSource = newValue;
                    ((GraphicsBase) drawing).RefreshDrawing();
                }
            }
        }

        #endregion Dependency Properties

        /// <summary>
        /// Sum of the three blocks that GetVisualChild indexes. For example, 5 drawings, 1 editing
        /// text item and 2 overlays give 8. A null Drawings contributes no editing items.
        /// </summary>
        protected override int VisualChildrenCount
        {
            get
            {
                int result = _drawings.Count;
                if (Drawings != null)
                    result += Drawings.OfType<ITextSupport>().Where(d => d.IsEditing).Count();
                result += _internalGraphics.Count;
                return result;
            }
        }

        /// <summary>
        /// Only "Up", "Down", "Left" and "Right" produce a step of one unit. Any other string still
        /// moves the selection by a zero offset.
        /// </summary>
        public void MoveSelection(string moveDirection)
        {
            // Starts at (0, 0), so each case sets one axis. "Left" gives (-1, 0).
            var offset = new Point();
            switch (moveDirection)
            {
                case "Up":
                    offset.Y = -1;
                    break;
                case "Down":
                    offset.Y = 1;
                    break;
                case "Right":
                    offset.X = 1;
                    break;
                case "Left":
                    offset.X = -1;
                    break;
                default:
                    break;
            }
            // ToArray snapshots the selection before any drawing moves, so the lazy Selection
            // query is not read while Move runs.
            foreach (GraphicsBase drawing in Selection.ToArray())
            {
                drawing.Move(offset.X, offset.Y);
            }
        }
    }
}
