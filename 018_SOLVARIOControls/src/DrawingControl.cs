/*
 * Wraps a drawing canvas as a user control. It exposes the image source, the drawing collection,
 * the active tool, the scale and the format options as dependency properties, and it registers
 * named commands that forward to the canvas. Each property that has a change callback goes through
 * a static lambda into an instance method, and of these only a scale change is passed on to the
 * canvas. Commands are registered under fixed string names, so senders elsewhere must use exactly
 * these constants to reach the canvas's select, unselect, delete, move, arrange and cancel
 * operations.
 */
using System.Windows.Controls;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;
using static SOLVARIO.Core.Messages.Document;
using DrawingTool = SOLVARIO.UI.Drawing.DrawingTool;

namespace SOLVARIO.Controls
{
	/// <summary>
	/// Interaction logic for DrawingControl.xaml
	/// </summary>
	public partial class DrawingControl : MVVMUserControl
	{
		#region Commands
		/// <summary>
		/// The command registry matches these plain strings, so their text is the contract callers
		/// rely on. Changing a value breaks any binding or sender that still uses the old text.
		/// </summary>
		public const string CommandSelectAll = "drawings.selectall";

		public const string CommandUnselect = "drawings.unselect";

		public const string CommandDelete = "drawings.delete";

		public const string CommandArrange = "drawings.arrange";

		public const string CommandCancel = "drawings.cancel";

		/// <summary>
		/// The move command carries a string argument that is passed unchanged to
		/// Canvas.MoveSelection, and that method decides its format.
		/// </summary>
		public const string CommandMove = "drawings.move.element";
		#endregion

		#region Source
		/// <summary>
		/// Source dependency property
		/// </summary>
		public static readonly DependencyProperty SourceProperty = DependencyProperty.Register(
			"Source", typeof(ImageSource), typeof(DrawingControl), 
			new PropertyMetadata(null,
				(System.Windows.DependencyObject o, DependencyPropertyChangedEventArgs args) => { (o as DrawingControl).OnSourceChanged((ImageSource)args.OldValue, (ImageSource)args.NewValue); }
			));

		/// <summary>
		/// Gets or sets source for image
		/// </summary>
		[System.ComponentModel.Category("Common")]
		[System.ComponentModel.Description("Gets or sets source for image")]
		public ImageSource Source
		{
			// The CLR wrapper only reads and writes the dependency property. Bindings and styles
			// set the value directly and skip this wrapper, so any reaction to a change belongs in
			// OnSourceChanged.
			get { return (ImageSource)GetValue(SourceProperty); }
			set { SetValue(SourceProperty, value); }
		}
		#endregion

		#region Drawings
		/// <summary>
		/// Drawings dependency property
		/// </summary>
		public static readonly DependencyProperty DrawingsProperty = DependencyProperty.Register(
			"Drawings", typeof(ObservableCollection<GraphicsBase>), typeof(DrawingControl),
			new PropertyMetadata(null,
				(System.Windows.DependencyObject o, DependencyPropertyChangedEventArgs args) => { (o as DrawingControl).OnDrawingsChanged((ObservableCollection<GraphicsBase>)args.OldValue, (ObservableCollection<GraphicsBase>)args.NewValue); }
			));

		/// <summary>
		/// Gets or sets drawings
		/// </summary>
		[System.ComponentModel.Category("Common")]
		public ObservableCollection<GraphicsBase> Drawings
		{
			get { return (ObservableCollection<GraphicsBase>)GetValue(DrawingsProperty); }
			set { SetValue(DrawingsProperty, value); }
		}
		#endregion

		#region DrawingTool
		/// <summary>
		/// DrawingTool dependency property
		/// </summary>
		public static readonly DependencyProperty DrawingToolProperty = DependencyProperty.Register(
			"DrawingTool", typeof(DrawingTool), typeof(DrawingControl),
			new PropertyMetadata(DrawingTool.None,
				(System.Windows.DependencyObject o, DependencyPropertyChangedEventArgs args) => { (o as DrawingControl).OnDrawingToolChanged((DrawingTool)args.OldValue, (DrawingTool)args.NewValue); }
			));

		/// <summary>
		/// Gets or sets drawing tool
		/// </summary>
		[System.ComponentModel.Category("Common")]
		[System.ComponentModel.Description("Gets or sets drawing tool")]
		public DrawingTool DrawingTool
		{
			// Defaults to DrawingTool.None. OnDrawingToolChanged runs only when the value actually
			// changes, so setting the same tool again does nothing.
			get { return (DrawingTool)GetValue(DrawingToolProperty); }
			set { SetValue(DrawingToolProperty, value); }
		}
		#endregion

		#region ActualScale
		/// <summary>
		/// ActualScale dependency property
		/// </summary>
		public static readonly DependencyProperty ActualScaleProperty = DependencyProperty.Register(
			"ActualScale", typeof(double), typeof(DrawingControl),
			new PropertyMetadata(1.0,
				(System.Windows.DependencyObject o, DependencyPropertyChangedEventArgs args) => { (o as DrawingControl).OnActualScaleChanged((double)args.OldValue, (double)args.NewValue); }
			));

		/// <summary>
		/// Gets or sets actual scale
		/// </summary>
		[System.ComponentModel.Category("Common")]
		public double ActualScale
		{
			// Defaults to 1.0. WPF does not call the change callback for a default value, so the
			// canvas keeps its own scale until this property is set to a different value. From
			// then on, OnActualScaleChanged copies each new value across.
			get { return (double)GetValue(ActualScaleProperty); }
			set { SetValue(ActualScaleProperty, value); }
		}
		#endregion

		#region ShapeOptions
		/// <summary>
		/// ShapeOptions dependency property
		/// </summary>
		public static readonly DependencyProperty ShapeOptionsProperty = DependencyProperty.Register(
			"ShapeOptions", typeof(ShapeOptionsModel), typeof(DrawingControl));

		/// <summary>
		/// Gets or sets shape options used in drawing
		/// </summary>
		[System.ComponentModel.Category("Format")]
		public ShapeOptionsModel ShapeOptions
		{
			// No change callback is registered for either format-options property, so replacing
			// these objects triggers nothing in this control.
			get { return (ShapeOptionsModel)GetValue(ShapeOptionsProperty); }
			set { SetValue(ShapeOptionsProperty, value); }
		}
		#endregion

		#region FontOptions
		/// <summary>
		/// FontOptions dependency property
		/// </summary>
		public static readonly DependencyProperty FontOptionsProperty = DependencyProperty.Register(
			"FontOptions", typeof(FontOptionsModel), typeof(DrawingControl));

		/// <summary>
		/// Gets or sets font options used in drawing
		/// </summary>
		[System.ComponentModel.Category("Format")]
		public FontOptionsModel FontOptions
		{
			get { return (FontOptionsModel)GetValue(FontOptionsProperty); }
			set { SetValue(FontOptionsProperty, value); }
		}
		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="DrawingControl"/> class.
		/// </summary>
		public DrawingControl()
		{
			// InitializeComponent creates the XAML-named elements, including Canvas, and
			// InitializeCommands later dereferences Canvas when it binds method groups.
			InitializeComponent();

			InitializeInternal();
		}
		#endregion

		#region Initialization
		protected override void Initialize()
		{ 
			InitializeCommands();
		}

		private void InitializeCommands()
		{
			// Each method group binds to the Canvas instance at registration time, so Canvas must
			// be non-null here. Commands without an argument use AddCommand, and the two that take
			// a string use AddCommand<string>.
			AddCommand(CommandSelectAll, Canvas.SelectAll);
			AddCommand(CommandUnselect, Canvas.UnselectAll);
			AddCommand(CommandDelete, Canvas.Delete);	
			AddCommand<string>(CommandMove, Canvas.MoveSelection);
			AddCommand<string>(CommandArrange, DoArrangeSelected);
			AddCommand(CommandCancel, DoCancel);
		}
		#endregion

		#region Commands
		private void DoCancel()
		{
			Canvas.OnCancelCurrentOperation();
		}

		/// <summary>
		/// Compares the argument case-sensitively: "front" calls MoveToFront and "back" calls
		/// MoveToBack. Any other string, including null, does nothing.
		/// </summary>
		private void DoArrangeSelected(string type)
		{ 
			if (type == "front")
			{
				Canvas.MoveToFront();
				return;
			}

			if (type == "back")
				Canvas.MoveToBack();
		}

		#endregion

		#region OnValueChanged

		#region OnSourceChanged
		protected void OnSourceChanged(ImageSource oldValue, ImageSource newValue)
		{
		}
		#endregion

		#region OnDrawingToolChanged
		protected void OnDrawingToolChanged(DrawingTool oldValue, DrawingTool newValue)
		{ 
		}
		#endregion

		#region OnActualScaleChanged
		protected void OnActualScaleChanged(double oldValue, double newValue)
		{ 
			// Only the new value is used, and no range check is made, so zero or negative scales
			// reach the canvas unchanged.
			Canvas.ActualScale = newValue;
		}
		#endregion

		#region OnDrawingsChanged
		private void OnDrawingsChanged(ObservableCollection<GraphicsBase> oldValue, ObservableCollection<GraphicsBase> newValue)
		{
		}
		#endregion
		#endregion  // OnValueChanged
	}
}
