/*
 * A user control that exposes Source, Drawings, DrawingTool, DrawingDefaults and ScopeId as
 * bindable properties and routes named commands to its Canvas member. Initialize registers each
 * command string against a canvas method or DoCancel; invoking "drawings.delete", for example,
 * runs Canvas.Delete. A change of Source only raises SourceChanged, and the other change callbacks
 * do nothing.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SOLVARIO.UI.Data;

namespace SOLVARIO.UI.Drawing
{
    /// <summary>
    /// Interaction logic for DrawingControl.xaml
    /// </summary>
    public partial class DrawingControl : MVVMUserControl
    {
        /// <summary>
        /// Command names used as keys when handlers are registered in InitializeCommands.
        /// </summary>
        public const string CommandSelectAll = "drawings.selectall";
        public const string CommandUnselect = "drawings.unselect";
        public const string CommandDelete = "drawings.delete";
        public const string CommandCancel = "drawings.cancel";

        /// <summary>
        /// Takes a string argument that is passed to Canvas.MoveSelection, which understands "Up",
        /// "Down", "Left" and "Right".
        /// </summary>
        public const string CommandMove = "drawings.move.element";

        /// <summary>
        /// Every change goes through OnSourceChanged, which raises the plain SourceChanged event.
        /// </summary>
        public static readonly DependencyProperty SourceProperty =
                DependencyProperty.Register("Source", typeof(ImageSource),
                typeof(DrawingControl),
                new PropertyMetadata(null, (o, args) =>
                ((DrawingControl)o).OnSourceChanged((ImageSource)args.OldValue, (ImageSource)args.NewValue)));

        public static readonly DependencyProperty DrawingsProperty =
                DependencyProperty.Register("Drawings", typeof(ObservableCollection<UIMediaDrawing>),
                typeof(DrawingControl),
                new PropertyMetadata(null, (o, args) =>
                ((DrawingControl)o).OnDrawingsChanged((ObservableCollection<UIMediaDrawing>)args.OldValue,
                        (ObservableCollection<UIMediaDrawing>)
                args.NewValue)));

        public static readonly DependencyProperty DrawingToolProperty =
                DependencyProperty.Register("DrawingTool", typeof(DrawingTool), typeof(DrawingControl),
                                            new PropertyMetadata(DrawingTool.None,
                                                                 (o, args) =>
                                                                 ((DrawingControl)o).
                                                                     OnDrawingToolChanged((DrawingTool)args.OldValue,
                                                                                          (DrawingTool)args.NewValue)));

        /// <summary>
        /// Registered without a change callback, so changes only update the stored value.
        /// </summary>
        public static readonly DependencyProperty DrawingDefaultsProperty =
                DependencyProperty.Register("DrawingDefaults", typeof(UIMediaDrawingDefaultParams),
                typeof(DrawingControl));

        public static readonly DependencyProperty ScopeIdProperty =
                DependencyProperty.Register("ScopeId", typeof(Guid), typeof(DrawingControl),
                new PropertyMetadata(Guid.Empty, (o, args) => ((DrawingControl)o).OnScopeIdChanged((Guid)args.OldValue,
                (Guid)args.NewValue)));

        public DrawingControl()
        {
            // InitializeComponent loads the control's markup before InitializeInternal runs.
            InitializeComponent();
            InitializeInternal();
        }

        [Category("Common")]
        [Description("Gets or sets source for image")]
        public ImageSource Source
        {
            get
            {
                return (ImageSource)GetValue(SourceProperty);
            }
            set
            {
                SetValue(SourceProperty, value);
            }
        }
        /// <summary>
        /// Raised after every Source change, with EventArgs.Empty.
        /// </summary>
        public event EventHandler SourceChanged;

        [Category("Common")]
        public ObservableCollection<UIMediaDrawing> Drawings
        {
            get
            {
                return (ObservableCollection<UIMediaDrawing>)GetValue(DrawingsProperty);
            }
            set
            {
                SetValue(DrawingsProperty, value);
            }
        }

        [Category("Common")]
        [Description("Gets or sets drawing tool")]
        public DrawingTool DrawingTool
        {
            get
            {
                return (DrawingTool)GetValue(DrawingToolProperty);
            }
            set
            {
                SetValue(DrawingToolProperty, value);
            }
        }

        [Category("Format")]
        public UIMediaDrawingDefaultParams DrawingDefaults
        {
            get
            {
                return (UIMediaDrawingDefaultParams)GetValue(DrawingDefaultsProperty);
            }
            set
            {
                SetValue(DrawingDefaultsProperty, value);
            }
        }

        [Category("Common")]
        public Guid ScopeId
        {
            get
            {
                return (Guid)GetValue(ScopeIdProperty);
            }
            set
            {
                SetValue(ScopeIdProperty, value);
            }
        }

        /// <summary>
        /// Registers the commands. Because Canvas.SelectAll and the others are bound as delegates
        /// at this point, Canvas must already exist when this runs.
        /// </summary>
        protected override void Initialize()
        {
            InitializeCommands();
        }

        private void InitializeCommands()
        {
            AddCommand(DrawingControl.CommandSelectAll, Canvas.SelectAll);
            AddCommand(DrawingControl.CommandUnselect, Canvas.UnselectAll);
            AddCommand(DrawingControl.CommandDelete, Canvas.Delete);
            // The generic overload passes the command's string argument to MoveSelection.
            AddCommand<string>(DrawingControl.CommandMove, Canvas.MoveSelection);
            // Unlike the other handlers, DoCancel reads Canvas at call time, not at registration.
            AddCommand(DrawingControl.CommandCancel, DoCancel);
        }

        private void DoCancel()
        {

            // Depending on mouse capture, this cancels the drag in progress or switches back to
            // the Pointer tool.
            Canvas.OnCancelCurrentOperation();
        }

        protected void OnSourceChanged(ImageSource oldValue, ImageSource newValue)
        {
            // The null check skips raising the event when no handler is attached.
            if (SourceChanged != null)
            {
                SourceChanged(this, EventArgs.Empty);
            }
        }

        protected void OnDrawingToolChanged(DrawingTool oldValue, DrawingTool newValue)
        {

        }

        private void OnDrawingsChanged(ObservableCollection<UIMediaDrawing> oldValue, ObservableCollection<UIMediaDrawing> newValue)
        {
        }

        private void OnScopeIdChanged(Guid oldValue, Guid newValue)
        {

        }

    }
}
