/*
 * Code-behind for a capture recording window that belongs to the main application window. It
 * restores the saved window position on load and stores it again on close. It also shows or hides
 * the options panel as the mouse enters or leaves the grid. The CanBeoptionsGridCollapsed flag
 * decides the hiding: mouse-leave collapses the options only while the flag is true, and both
 * loading and a click in either screenshot text box set it to false so the panel stays visible.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SOLVARIO.Common;
using SOLVARIO.Common.Data;
using SOLVARIO.Common.FileSystem;
using SOLVARIO.Core;
using SOLVARIO.Core.UI;
using SOLVARIO.UI.Data;
using Se7enRedLines.UI.MVVM;
using UIMsg = BelreVia.Metro.UIMsg;
using UINavigationMsg = BelreVia.Metro.UINavigationMsg;
using UINavWorkspaceTarget = BelreVia.Metro.UINavWorkspaceTarget;
using UserActionMsg = BelreVia.Metro.UserActionMsg;
using Humanizer;
using GalaSoft.MvvmLight.Messaging;
using SOLVARIO.Capturing;
using SOLVARIO.Common.Logging;
using BelreVia.Metro.Controls;

namespace BelreVia.Metro
{
	/// <summary>
	/// Recording window
	/// </summary>
	public partial class RecordingWindow : WindowBase
	{
		public bool CanBeoptionsGridCollapsed { get; set; }

		/// <summary>
		/// Marked obsolete as an error, so any compiled use fails. It only hands
		/// CaptureType.Invalid to the real constructor.
		/// </summary>
		[Obsolete("You don't look like a serializer", true)]
		public RecordingWindow() : this(CaptureType.Invalid)
		{
		}

		/// <summary>
		/// Ctor
		/// </summary>
		public RecordingWindow(CaptureType captureType)
		{
			// Owner is assigned before the XAML loads, so the window is tied to the main window
			// from the runtime context.
			Owner = PDRuntimeContext.Current.Window;

			InitializeComponent();

			Model = new RecordingWindowViewModel(captureType);

			Closing += Window_Closing;
			Loaded += Window_Loaded;

			grid.MouseEnter += Grid_OnMouseEnter;
			grid.MouseLeave += Grid_OnMouseLeave;

			TextBoxScreenshotDescription.PreviewMouseDown += OnTextBoxMouseClick;
			TextBoxScreenshotTitle.PreviewMouseDown += OnTextBoxMouseClick;
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			var location = CoreGlobal.AppData.Options.UI.RecordingWindow.Location;

			if (location != null)
			{
				// A saved point outside every screen's working area is ignored, and the window
				// keeps its default position. For example, (-2000, 100) is ignored when the only
				// screen spans 0 to 1920.
				var point = new Point(location.Value.X, location.Value.Y);

				// check point is on a screen
				if (PdScreen.AllScreens().Any(s => s.WorkingArea.Contains(point)))
				{
					// set position
					Left = location.Value.X;
					Top = location.Value.Y;
				}
			}

			CanBeoptionsGridCollapsed = false;
			options.Visibility = Visibility.Visible;
			UpdateLayout();

			if (Model != null) ((RecordingWindowViewModel)Model).OnLoaded();
		}

		private void Window_Closing(object sender, CancelEventArgs e)
		{
			CoreGlobal.AppData.Options.UI.RecordingWindow.Location = UIMediaTransformer.ToMedia(new Point(Left, Top));
		}

		private void Grid_OnMouseLeave(object sender, MouseEventArgs e)
		{
			if (CanBeoptionsGridCollapsed)
				options.Visibility = Visibility.Collapsed;
		}

		private void Grid_OnMouseEnter(object sender, MouseEventArgs e)
		{
			options.Visibility = Visibility.Visible;
		}

		private void OnTextBoxMouseClick(object sender, EventArgs e)
		{
			CanBeoptionsGridCollapsed = false;
		}
	}
}
