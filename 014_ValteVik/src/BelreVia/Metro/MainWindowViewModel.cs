/*
 * View model for the main workspace window, exposing window commands and named values for binding.
 * During initialization it restores the window size from the saved app data. It then subscribes to
 * window events that write location, size and state back into the same CoreGlobal.AppData object.
 * On load it reapplies the saved location and state. All of this applies only when the saved UI
 * options include workspace window settings.
 */
namespace BelreVia.Metro
{
    using System.Windows;

    using GalaSoft.MvvmLight.Messaging;

    using SOLVARIO.Common;
    using SOLVARIO.Common.Data;
    using SOLVARIO.Common.FileSystem;
    using SOLVARIO.UI.Data;

    using Se7enRedLines.UI.MVVM;
using SOLVARIO.Common.App;
    using Segment.Model;
    using Segment;
    using System.Windows.Threading;

    public class MainWindowViewModel : WindowViewModel
    {
        #region Commands

        /// <summary>
        /// Command keys registered in InitializeCommands and looked up by these strings.
        /// </summary>
        public const string CommandDoClose = "window.close";

        public const string CommandDoMinimize = "window.minimize";

        public const string CommandDoMaximizeRestore = "window.maximizerestore";

        #endregion

        #region Values

        /// <summary>
        /// Value keys read and written by the SetValue and GetValue style store of the base view
        /// model.
        /// </summary>
        public const string ValueNavigationIsVisible = "navigation.isvisible";

        public const string ValueUpdateAvailable = "update.available";

        public const string ValueUpdateInfo = "update.info";

        public const string ValueBusyBlur = "busy.blur";
        #endregion

        #region Fields

        private IMessenger _messenger;

        #endregion

        #region Interface

        /// <summary>
        /// The push and the pop use the same message text.
        /// </summary>
        public void PushBusy()
        {
            base.PushBusy("Moving workspace...", true);
        }

        public void PopBusy()
        {
            this.PopBusy("Moving workspace...");
        }

        #endregion

        #region Initializing

        /// <summary>
        /// CoreGlobal.AppData must already be loaded when this runs, because its options are read
        /// without a null check.
        /// </summary>
        protected override void Initialize()
        {
            this._messenger = PDRuntimeContext.Current.IoC.Resolve<IMessenger>();

            this.InitializeCommands();

            var uiparams = CoreGlobal.AppData.Options.UI;

            // Only the size is applied here; the location and state are applied in the Loaded
            // handler below.
            if (uiparams.WorkspaceWindow != null)
            {
                var wp = uiparams.WorkspaceWindow;
                this.Window.Width = wp.Size.Width;
                this.Window.Height = wp.Size.Height;
            }

            this.Window.LocationChanged += (sender, args) =>
                {
                    // These handlers do nothing while WorkspaceWindow is not set, as the size
                    // restore above allows for it being null.
                    var wparams = CoreGlobal.AppData.Options.UI.WorkspaceWindow;
                    // Location and size are recorded only in the Normal state, so maximized bounds
                    // never overwrite the restore bounds.
                    if (wparams != null && this.Window.WindowState == WindowState.Normal)
                    {
                        wparams.Location = new Point(this.Window.Left, this.Window.Top).ToMedia();
                    }
                };

            this.Window.SizeChanged += (sender, args) =>
                {
                    var wparams = CoreGlobal.AppData.Options.UI.WorkspaceWindow;
                    if (wparams != null && this.Window.WindowState == WindowState.Normal)
                    {
                        wparams.Size = args.NewSize.ToMedia();
                    }
                };

            this.Window.StateChanged += (sender, args) =>
                {
                    var wparams = CoreGlobal.AppData.Options.UI.WorkspaceWindow;
                    // Minimized is never stored, so a restored window opens normal or maximized,
                    // not minimized.
                    if (wparams != null && this.Window.WindowState != WindowState.Minimized)
                    {
                        wparams.WindowState = this.Window.WindowState;
                    }
                };

            this.Window.Loaded += (sender, args) =>
                {
                    var wparams = CoreGlobal.AppData.Options.UI.WorkspaceWindow;
                    if (wparams == null)
                    {
                        return;
                    }
                    var location = wparams.Location;
                    if (location.HasValue)
                    {
                        this.Window.Left = location.Value.X;
                        this.Window.Top = location.Value.Y;
                    }
                    this.Window.WindowState = wparams.WindowState;
                };

            // Default values: no update available, and busy blur at zero as a double.
            SetValue(ValueUpdateAvailable, false);
            SetValue(ValueBusyBlur, 0d);
        }

        private void InitializeCommands()
        {
            this.AddCommand(CommandDoClose, this.DoClose);

            this.AddCommand(CommandDoMinimize, this.DoMinimize);

            this.AddCommand(CommandDoMaximizeRestore, this.DoMaximizeRestore);
        }

        #endregion

        #region Commands support

        private void DoClose()
        {
            this.Window.Close();
        }

        private void DoMinimize()
        {
            this.Window.WindowState = WindowState.Minimized;
        }

        private void DoMaximizeRestore()
        {
            // Maximized goes to Normal. Normal or Minimized goes to Maximized.
            var state = this.Window.WindowState == WindowState.Maximized
                        ? WindowState.Normal
                        : WindowState.Maximized;

            this.Window.WindowState = state;
        }

        #endregion

        #region Design time

        /// <summary>
        /// Design-time values show the update indicator so it is visible in the designer.
        /// </summary>
        protected override void InitializeDesignTime()
        {
            SetValue(ValueUpdateAvailable, true);
            SetValue(ValueBusyBlur, (double)0);
        }

        #endregion

    }
}
