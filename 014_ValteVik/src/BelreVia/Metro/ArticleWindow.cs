/*
 * Hosts an article in a window whose frame passes navigation events to the page view models, and
 * whose size, position and state are restored from the shared ArticleWindow UI options and written
 * back to them. Initialize must run after construction. It builds the view model from the stored
 * path, wires the frame hooks and applies the saved size at once. Position and state wait for
 * Loaded. Hotkey subscription and cleanup are passed to the view model through the window's
 * dispatcher.
 */
using System;
using System.Windows;

using GalaSoft.MvvmLight.Messaging;

using SOLVARIO.Common.App;
using SOLVARIO.Common.Data;
using static SOLVARIO.UI.CapturingMsg;
using SOLVARIO.UI.Data;
using SOLVARIO.Common;
using SOLVARIO.Common.FileSystem;


using Se7enRedLines.UI;
using Se7enRedLines.UI.MVVM;

using SOLVARIO.UI;
using SOLVARIO.Capturing;
using System.Linq;


namespace BelreVia.Metro {
    /// <summary>
    /// Interaction logic for ArticleWindow.xaml
    /// </summary>
    public partial class ArticleWindow : WindowBase {
        /// <summary>
        /// File path handed to the view model in Initialize; empty when the parameterless
        /// constructor is used.
        /// </summary>
        private readonly string _path;

        public ArticleWindow() : this(string.Empty) {
        }
        public ArticleWindow(string path) {
            this._path = path;
            this.InitializeComponent();
        }

        public new ArticleWindowViewModel Model {
            get { return (ArticleWindowViewModel)base.Model; }
            set { base.Model = value; }
        }
        public void Initialize() {
			var mdl = new ArticleWindowViewModel(this._path);

			// frame :navigation
			this.mainframe.NavigationService.Navigating += (sender, args) => {
				// The frame still holds the page being left, so its model gets the extra data
				// before the new page replaces it.
				var page = mainframe.NavigationService.Content as PageBase;
				if (page != null) {
					page.Model.OnNavigatingFrom(args.ExtraData);
				}
			};
			this.mainframe.NavigationService.Navigated += (sender, args) => {
				var page = args.Content as PageBase;
				if (page != null) {
					page.Model.OnNavigatedTo(args.ExtraData);
				}
			};

			// window :properties
			this.Model = mdl;
			var w = this;
			var ui = CoreGlobal.AppData.Options.UI;
			if (ui.ArticleWindow != null) {
				var articleWindow = ui.ArticleWindow;
				w.Width = articleWindow.Size.Width;
				w.Height = articleWindow.Size.Height;
			}
			w.LocationChanged += (sender, args) => {
				var articleWindow = CoreGlobal.AppData.Options.UI.ArticleWindow;
				// Only a Normal window's position is saved, so maximized coordinates never
				// overwrite the restore location.
				if (articleWindow != null && w.WindowState == WindowState.Normal) {
					articleWindow.Location = UIMediaTransformer.ToMedia(new System.Windows.Point(w.Left, w.Top));
				}
			};
			w.SizeChanged += (sender, args) => {
				var articleWindow = CoreGlobal.AppData.Options.UI.ArticleWindow;
				if (articleWindow != null && w.WindowState == WindowState.Normal) {
					articleWindow.Size = UIMediaTransformer.ToMedia(args.NewSize);
				}
			};
			w.StateChanged += (sender, args) => {
				var articleWindow = CoreGlobal.AppData.Options.UI.ArticleWindow;
				// Minimized is never stored, so the window is not reopened minimized.
				if (articleWindow != null && w.WindowState != WindowState.Minimized) {
					articleWindow.WindowState = w.WindowState;
				}
			};
			// load location in loaded event (using top & left when not loaded, will overwrite actual location with defaults)
			w.Loaded += (sender, args) => {
				var articleWindow = CoreGlobal.AppData.Options.UI.ArticleWindow;
				if (articleWindow == null) {
					return;
				}
				if (articleWindow.Location != null) {
					var p = new System.Windows.Point(articleWindow.Location.Value.X, articleWindow.Location.Value.Y);
					// The saved point is applied only if some screen's working area contains it; a
					// location on a monitor that is no longer attached leaves the default
					// position.
					if (PdScreen.AllScreens().Any(s => s.WorkingArea.Contains(p))) {
						w.Left = articleWindow.Location.Value.X;
						w.Top = articleWindow.Location.Value.Y;
					}
				}				
				// the window can only be maximized after it has been shown
				w.WindowState = articleWindow.WindowState;
			};
		}

		protected internal void SubscribeToEvents() {
			this.Dispatcher.Invoke(new Action(() => {
				this.Model.SubscribeToEvents();
			}));
		}
		protected internal void UnsubscribeFromEvents() {
			// Once the dispatcher has started or finished shutting down, Invoke would no longer
			// process queued work, so the unsubscribe runs directly on the calling thread.
			if (
				this.Dispatcher.HasShutdownFinished || 
				this.Dispatcher.HasShutdownStarted) 
			{
				this.Model.UnsubscribeFromEvents();
			} else {
				this.Dispatcher.Invoke(new Action(() => {
					this.Model.UnsubscribeFromEvents();
				}));
			}
		}

		public override void Cleanup() {
			// The page shown in the frame is cleaned up before the window's own cleanup, if it
			// implements ICleanup.
			var cleanupable = this.mainframe.Content as GalaSoft.MvvmLight.ICleanup;
			if (cleanupable != null) {
				cleanupable.Cleanup();
			}
			base.Cleanup();
		}
    }
}
