/*
 * Drives an article window. It resolves the undo manager, the messenger and three message
 * listeners from the runtime IoC container. Initialize starts the listeners, registers the window
 * commands and the undo/redo/save bindings, and opens the article file in the background. Capture
 * hotkeys are registered through HotkeyManager and tracked by a flag: a capture start removes them
 * and the captured message restores them. Undo, redo, save and closing become messenger messages,
 * and Cleanup stops the listeners.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;

using SOLVARIO.Common.App;
using SOLVARIO.Common.Data;
using SOLVARIO.Common.UndoManager;
using static SOLVARIO.UI.CapturingMsg;
using SOLVARIO.UI.Data;
using SOLVARIO.Common;
using SOLVARIO.Common.FileSystem;
using SOLVARIO.Capturing;


using Se7enRedLines.UI;
using Se7enRedLines.UI.MVVM;

using SOLVARIO.UI;
using SOLVARIO.Core.UI;

namespace BelreVia.Metro {
	public class ArticleWindowViewModel : WindowViewModel {
		#region Commands
		public const string CommandDoClose = "window.close";
		public const string CommandDoMinimize = "window.minimize";
		public const string CommandDoMaximizeRestore = "window.maximizerestore";
		#endregion

		#region Values
		public const string ValueNavigationIsVisible = "navigation.isvisible";
		public const string ValueUpdateAvailable = "update.available";
		public const string ValueUpdateInfo = "update.info";
		public const string ValueBusyBlur = "busy.blur";
		#endregion

		private ArticleViewModel _document;
        private WorkspaceViewModel _workspace;

		private readonly IUndoManager _undoManager;
		private readonly IMessenger _messenger;

		private readonly string _path;
		private ArticleMessageListener _articleMsgListener;
		private CapturingMessageListener _capturingMsgListener;
		private ArticleUserActionMessageListener _userActionMsgListener;

		/// <summary>
		/// True while this instance holds registrations in HotkeyManager; it prevents subscribing
		/// twice and skips unsubscribing when nothing is held.
		/// </summary>
		private bool _isSubscribedToHotKeys = false;

		/// <summary>
		/// Set only when a capture start removed the hotkeys, so the captured message knows to put
		/// them back; a capture that starts while unsubscribed leaves it false.
		/// </summary>
		private bool _needsToBeResubscribed;
		private WindowState _stateBeforeRecordingStarted;

		public ArticleWindowViewModel() : this(string.Empty) {
		}
		public ArticleWindowViewModel(string path) {
			this._path = path;

			// In the designer nothing is resolved, so the services and listeners stay null and the
			// members that use them only work at runtime.
			if (!IsInDesignMode) {
				var ioc = PDRuntimeContext.Current.IoC;
				_undoManager = ioc.Resolve<IUndoManager>();
				_messenger = ioc.Resolve<IMessenger>();
				_articleMsgListener = ioc.Resolve<ArticleMessageListener>();
				_capturingMsgListener = ioc.Resolve<CapturingMessageListener>();
				_userActionMsgListener = ioc.Resolve<ArticleUserActionMessageListener>();
			}
		}

        public ArticleViewModel Document {
			get { return this._document; }
			set { this.Set("Document", ref this._document, value, false); }
		}

        public WorkspaceViewModel Workspace {
			get { return this._workspace; }
			set { this.Set("Workspace", ref this._workspace, value, false); }
		}

		protected override void Initialize() {
			this.InitializeCommands();

			// initial values
			this.SetValue(ValueUpdateAvailable, false);
			this.SetValue<double>(ValueBusyBlur, 0);

			// subscribe to messages
			this._articleMsgListener.Start();
			this._capturingMsgListener.Start();
			this._userActionMsgListener.Start();

			// Opening is posted to the dispatcher so it runs after Initialize returns and the
			// bindings below are in place; the file read itself then runs on a worker task.
			Dispatcher.CurrentDispatcher.BeginInvoke(new Action(this.InitializeArticleInfo));

			// create bindings
			this.Window.CommandBindings.Add(new CommandBinding(ApplicationCommands.Undo, this.DoUndo));
			this.Window.CommandBindings.Add(new CommandBinding(ApplicationCommands.Redo, this.DoRedo));
			this.Window.CommandBindings.Add(new CommandBinding(ApplicationCommands.Save, this.DoSave));

			// subscribe to these messages for the lifetime of this instance
			this._messenger.SubscribeInContext<CaptureScreenshotMessage>(this, this.OnCaptureStarted);
			this._messenger.SubscribeInContext<ScreenshotCapturedMessage>(this, this.OnCapturedFinished);
		}

		protected internal void SubscribeToEvents() {
			if (!this._isSubscribedToHotKeys) {
				// subscribe to new hotkeys

				var hotkeys = CoreGlobal.AppData.Options.Hotkeys;

                // The gestures are read from the current hotkey options, so changed gestures take
                // effect on the next subscribe that follows an unsubscribe.
                HotkeyManager.Subscribe(this, hotkeys.Hotkeys[PdHotkeyType.CaptureRegion].KeyGesture, this.DoCaptureRegion);
                HotkeyManager.Subscribe(this, hotkeys.Hotkeys[PdHotkeyType.CaptureActiveWindow].KeyGesture, this.DoCaptureWindow);
                HotkeyManager.Subscribe(this, hotkeys.Hotkeys[PdHotkeyType.CaptureActiveMonitor].KeyGesture, this.DoCaptureScreen);
                HotkeyManager.Subscribe(this, hotkeys.Hotkeys[PdHotkeyType.RecordingStartStop].KeyGesture, this.DoRecording);

				this._isSubscribedToHotKeys = true;
			}
		}

		#region DoCapture(s)


		private void DoCaptureScreen(HotkeyEventArgs e) {
			this.DoCapture(CaptureType.Fullscreen);
		}
		private void DoCaptureWindow(HotkeyEventArgs e) {
			this.DoCapture(CaptureType.Window);
		}
		private void DoCaptureRegion(HotkeyEventArgs e) {
			this.DoCapture(CaptureType.Region);
		}

		private void DoCapture(CaptureType captureType) {
			// The work is posted to the dispatcher, so the hotkey callback returns at once; a
			// single capture is dropped while a recording is running.
			this.Dispatcher.BeginInvoke(new Action(() => {

				var recorder = PDRuntimeContext.Current.IoC.Resolve<IScreenshotRecorder>();
				if (recorder.Recording) {
					return;
				}
				this._messenger.PublishInContext(new CaptureScreenshotMessage(captureType));
				// The chosen type is remembered in the capturing options after the message is
				// published.
				CoreGlobal.AppData.Options.Capturing.StandaloneCaptureType = captureType;

			}));
		}

		#endregion

		#region OnCaptured
		private void OnCaptureStarted(CaptureScreenshotMessage obj) {
			// Hotkeys are released while a capture runs. The resubscribe flag is set only if they
			// were held, so OnCapturedFinished won't subscribe a window that was already
			// unsubscribed.
			if (this._isSubscribedToHotKeys) {
				this.UnsubscribeFromEvents();
				this._needsToBeResubscribed = true;
			}
		}
		private void OnCapturedFinished(ScreenshotCapturedMessage e) {
			if (this._needsToBeResubscribed) {
				this._needsToBeResubscribed = false;
				this.SubscribeToEvents();
			}
		}
		#endregion

		#region Recording

		private void DoRecording(HotkeyEventArgs e) {
			this.DoRecording(CoreGlobal.AppData.Options.Capturing.RecordingCaptureType);
		}
		private void DoRecording(CaptureType captureType) {
			this.Dispatcher.BeginInvoke(new Action(() => {
				var recorder = PDRuntimeContext.Current.IoC.Resolve<IScreenshotRecorder>();
				// A running recording is stopped only if it belongs to this runtime context. A
				// recording owned by another context is left alone, and no new session starts
				// because Recording is still true.
				if (recorder.Recording && recorder.RecordingRuntime == PDRuntimeContext.Current) {
					recorder.StopRecording();
					return;
				}
				if (!recorder.Recording) {
					this._messenger.PublishInContext(new CaptureScreenshotSessionMessage(captureType));
				}
			}));
		}
		#endregion
		protected internal void UnsubscribeFromEvents() {
			if (this._isSubscribedToHotKeys) {
				// unsubscribe to all hotkeys
				HotkeyManager.Unsubscribe(this);
				this._isSubscribedToHotKeys = false;
			}
		}

		private void InitializeArticleInfo() {
			// The startup command is read on the dispatcher thread before the task starts and is
			// used in the continuation.
			var cmd = PDRuntimeContext.Current.StartupCmd;
			// PdFile.Open runs on a worker task. The continuation is scheduled on the UI
			// synchronization context captured here, so setting Document and navigating happen on
			// the UI thread.
			Task.Factory.StartNew(() => PdFile.Open(this._path) as DocumentArticle).ContinueWith(t => {
				if (!t.IsFaulted) {
					// If the opened file is not a DocumentArticle, the cast yields null and
					// the open error is shown.
					var article = t.Result;
					if (article == null) {
						PDMessageBox.Error("Error", "Cannot open article file. It might be corrupted.");
						return;
					}
					this.Document = article.ToViewModel();
					// Searches the article's folder for files with the manual extension. The
					// manual path is set only when exactly one matches, so zero or several matches
					// leave it unset.
					var files = Directory.GetFiles(Path.GetDirectoryName(this.Document.OriginalFilePath), string.Format("*{0}",PdFileConstants.Manual.CurrentExt));
					if (files.Length == 1) {
						this.Document.ManualOriginalFilePath = files[0];
					}
					var workspace = CoreGlobal.Workspace;
					this.Workspace = workspace.ToViewModel();
					((ArticleWindow)this.Window).mainframe.Navigate(new ArticlePage(this.Document));

					// An article-capture startup command triggers a capture right after the page
					// opens: a single screenshot, or a capture session when IsSession is set.
					if (cmd != null && cmd is PdArticleCaptureCommand) {
						var articleCmd = (PdArticleCaptureCommand)cmd;
						if (!articleCmd.IsSession) {
							this._messenger.PublishInContext(new CaptureScreenshotMessage(articleCmd.CaptureType));
						} else {
							this._messenger.PublishInContext(new CaptureScreenshotSessionMessage(articleCmd.CaptureType));
						}
					}
				} else {
					// A fault while opening is logged and shows the same error as a file that is
					// not an article.
					PDLog.Error(t.Exception);
					PDMessageBox.Error("Error", "Cannot open article file. It might be corrupted.");
				}
			}, TaskScheduler.FromCurrentSynchronizationContext());
		}

		private void InitializeCommands() {
			this.AddCommand(ArticleWindowViewModel.CommandDoClose, this.DoClose);
			this.AddCommand(ArticleWindowViewModel.CommandDoMinimize, this.DoMinimize);
			this.AddCommand(ArticleWindowViewModel.CommandDoMaximizeRestore, this.DoMaximizeRestore);
		}

		private void DoSave(object sender, ExecutedRoutedEventArgs e) {
			this._messenger.PublishInContext(new UserActionMsg.ArticleFlushMessage());
		}
		private void DoRedo(object sender, ExecutedRoutedEventArgs e) {
			this._messenger.PublishInContext(new UserActionMsg.DoRedoMessage());
		}
		private void DoUndo(object sender, ExecutedRoutedEventArgs e) {
			this._messenger.PublishInContext(new UserActionMsg.DoUndoMessage());
		}

		#region Commands-related 
		private void DoClose() {
			this.Window.Close();
		}
		private void DoMinimize() {
			this.Window.WindowState = WindowState.Minimized;
		}
		private void DoMaximizeRestore() {
			// Maximized goes to Normal; any other state, Minimized included, goes to Maximized.
			this.Window.WindowState = (this.Window.WindowState == WindowState.Maximized) ? WindowState.Normal : WindowState.Maximized;
		}
		#endregion

		protected override bool OnClosing() {
			var args = new UserActionMsg.ArticleClosingMessage();
			// Handlers may set Cancel on the message; closing proceeds only when Cancel is still
			// false after publishing.
			CoreGlobal.Messenger.PublishInContext(args);
			return !args.Cancel;
		}

		public override void Cleanup() {
			// The three listeners started in Initialize are stopped before the base cleanup runs.
			this._articleMsgListener.Stop();
			this._capturingMsgListener.Stop();
			this._userActionMsgListener.Stop();

			base.Cleanup();
		}
		/// <summary>
		/// Designer data: the update flag is on, and a placeholder workspace and a dirty sample
		/// article give the bindings values.
		/// </summary>
		protected override void InitializeDesignTime() {
			this.SetValue(ValueUpdateAvailable, true);
			this.SetValue<double>(ValueBusyBlur, 0);

			this.Workspace = new WorkspaceViewModel("Workspace", DateTime.Now, string.Empty);
            this.Document = new ArticleViewModel("New Guide", string.Empty, string.Empty, DateTime.Now, string.Empty) { IsDirty = true };
		}
	}
}
