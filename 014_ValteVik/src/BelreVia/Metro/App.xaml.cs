/*
 * Starts the desktop app as a single instance and turns any file named on the command line into a
 * startup command (open article, open manual or import manual package). The file's type comes from
 * its metadata. When no main runtime context exists yet, it shows a splash screen and a one-shot
 * timer loads or creates the app data, then opens the workspace with that command. When a main
 * runtime context already exists, the same command is instead published as a message through the
 * runtime's messenger. Unhandled exceptions on the dispatcher and on the app domain are logged,
 * and the dispatcher ones end the process.
 */
namespace BelreVia.Metro
{
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Interop;

    using GalaSoft.MvvmLight.Threading;

    using Se7enRedLines.UI;

    using SOLVARIO.Common;
    using SOLVARIO.Common.App;
    using SOLVARIO.Common.Data;
    using SOLVARIO.Core.Services;
using GalaSoft.MvvmLight.Messaging;

    public partial class App : SingletonApplication
    {
        #region ctor

        /// <summary>
        /// Runs once, before the first App is built on Main's thread, so DispatcherHelper captures
        /// that UI thread's dispatcher for later marshalling.
        /// </summary>
        static App()
        {
            DispatcherHelper.Initialize();
        }

        public App()
        {
            this.InitializeComponent();

            // Dispatcher exceptions are handled and end the app; app-domain exceptions from other
            // threads are only logged.
            this.DispatcherUnhandledException += this.OnUnhandledException;
            this.SingletonStartup += this.OnStartup;

            AppDomain.CurrentDomain.UnhandledException += this.OnUnhandledException;
        }

        /// <summary>
        /// WPF needs its UI thread to be single-threaded apartment, so the entry point is marked
        /// STA.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            var application = new App();
            application.InitializeComponent();
            application.Run();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Control runs from here in order: parse arguments, build at most one startup command,
        /// then either cold-start the workspace or hand the command to the running context.
        /// </summary>
        private void OnStartup(object sender, SingletonAppStartupEventArgs e)
        {
            var args = e.Args;

            PDLog.Debug("Startup. Version={0}", "4.3.0");

            if (args != null && args.Length > 0)
            {
                PDLog.Debug("Startup. arguments: " + string.Join(",", args));
            }
            else
            {
                PDLog.Debug("Startup. no arguments.");
            }

            PdStartupCommand startupCmd = null;
            // A file argument exists only past the first element, so anything of length one or
            // less leaves startupCmd null.
            if (args.Length > 1)  // 1st arg is always path to exe!
            {
                // With more than three parts, the path was split at several spaces. Assuming the
                // first argument equals ExecutablePath, ["app.exe", "C:\My", "Big", "Doc.x"] joins
                // to "app.exe C:\My Big Doc.x" and becomes the single element "C:\My Big Doc.x".
                if (args.Length > 3)
                {
                    var joinedLine = string.Join(" ", args);

                    PDLog.Debug("joined line: " + joinedLine);

                    joinedLine = joinedLine.Replace(PDEnvironment.ExecutablePath, "").Trim();

                    PDLog.Debug("replaced line: " + joinedLine);

                    args = new[] { joinedLine };
                }

                var path = string.Empty;
                // Length 1 is only reachable after the join above. Length 3 rejoins one split:
                // ["app.exe", "C:\My", "Doc.x"] gives "C:\My Doc.x".
                if (args.Length == 1)
                   path = args[0];
                if (args.Length == 2)
                   path = args[1];
                else if (args.Length == 3)
                   path = args[1] + ' ' + args[2];

                PDLog.Debug("Startup. Extracted startup file path: " + path);

                if (!string.IsNullOrEmpty(path))
                {
                    try
                    {
                        PDLog.Debug("Startup. getting metadata");

                        // The path stored in the metadata, not the raw argument, is what the
                        // commands receive.
                        var metadata = SOLVARIO.Common.FileSystem.PdFile.GetMetadata(path);

                        if (metadata != null)
                        {
                            PDLog.Debug("Startup. startup file type \"{0}\"", metadata.Type);

                            if (metadata.Type == SOLVARIO.Common.FileSystem.PdFileType.Article)
                            {
                                startupCmd = new PdOpenArticleCommand(metadata.Path);
                            }
                            else if (metadata.Type == SOLVARIO.Common.FileSystem.PdFileType.Manual)
                            {
                                startupCmd = new PdOpenManualCommand(metadata.Path);
                            }
                            else if (metadata.Type == SOLVARIO.Common.FileSystem.PdFileType.ManualPackage)
                            {
                                startupCmd = new PdOpenManualPackageCommand(metadata.Path);
                            }
                            else
                            {
                                PDLog.Debug("Startup. File format is not supported: {0}. type: {1}", path, metadata.Type);
                                SOLVARIO.Core.UI.PDMessageBox.Info("File format is not supported", "This file is not supported by ValteVik");
                            }

                            if (startupCmd != null)
                            {
                                PDLog.Debug("Startup. startupCmd initialized: " + startupCmd.GetType().Name);
                            }
                        }
                        else
                        {
                            PDLog.Debug("Startup. File doesn't have metadata.");
                        }

                    }
                    catch (Exception ex)
                    {
                        // A failure reading the file is only logged, so startup still continues
                        // with no command.
                        PDLog.Error(ex);
                    }
                }
            }

            PDLog.Debug("Startup. init");

            var runtime = PDRuntimeContext.GetMainContext();

            if (runtime == null)
            {
                PDLog.Debug("Startup. No main runtime initialized.");

                int iocp;
                int worker;
                System.Threading.ThreadPool.GetMaxThreads(out iocp, out worker);
                PDLog.Debug("Threading:: {0}, {1}", iocp, worker);

                // The splash becomes MainWindow so the app has a window while the app data loads.
                var splash = new SplashScreen();
                Current.MainWindow = splash;
                splash.Show();

                System.Windows.Threading.DispatcherTimer dt = null;
                // dt is declared first so the callback can reference it. The timer stops itself at
                // once, so the body runs a single time, one second after start at background
                // priority on the splash's dispatcher.
                dt = new System.Windows.Threading.DispatcherTimer(
                    TimeSpan.FromSeconds(1),
                    System.Windows.Threading.DispatcherPriority.Background,
                    (sender1, a) =>
                    {
                        try
                        {
                            dt.Stop();

                            PDLog.Debug("Startup. Looking for app data.");

                            var userDir = PDEnvironment.UserDir;
                            var appDataFileName = System.IO.Path.Combine(userDir, SOLVARIO.Common.FileSystem.PdFileConstants.AppData.CurrentFileName);

                            var appDataExists = System.IO.File.Exists(appDataFileName);
                            // A missing app data file is created first, so the open below always
                            // has a file to read unless creation failed.
                            if (!appDataExists)
                            {
                               this.TryToCreateAppData(userDir);
                            }

                            this.TryToOpenAppData(appDataFileName, userDir, true);

                            // The startup command, possibly null, is passed to the workspace,
                            // which is opened only after CoreGlobal.AppData has been set.
                            PDWindowManager.OpenWorkspace(startupCmd);
                        }
                        catch (Exception ex)
                        {
                            PDLog.Error(ex, "Couldn't initialize applications startup.");
                            MessageBox.Show("Couldn't initialize applications. You need to install latest Microsoft .NET Framework 4.5. Please contact us at support@vendor.example.",
                                            "ValteVik", MessageBoxButton.OK);
                            this.Shutdown(0);
                        }

                        // Keyboard gestures are set up in their own try, so they are registered
                        // even when workspace startup fails.
                        try
                        {
                           this.InitAppCommands();
                        }
                        catch (Exception ex)
                        {
                           PDLog.Error(ex);
                        }
                    },
                    splash.Dispatcher);

                // Returning here skips the licence check and message dispatch below, which apply
                // only when a main runtime context already exists.
                return;
            }

            PDLog.Debug("Startup. Main runtime has been initialized.");

            var licenseService = runtime.IoC.Resolve<ILicenseService>();
            // In these three licence states the file is not opened and only a notice is shown.
            if (licenseService.State == LicenseState.Undefined || licenseService.State == LicenseState.UnExpired || licenseService.State == LicenseState.Expired)
            {
                SOLVARIO.Core.UI.PDMessageBox.Info("ValteVik", "ValteVik is not Activated.");
                return;
            }

            if (startupCmd != null)
            {
               PDLog.Debug("Startup. Run cmd: " + startupCmd.GetType());
            }

            try
            {
                var messenger = runtime.IoC.Resolve<IMessenger>();

                // Each command type maps to one messenger message; the package import asks the
                // user before importing.
                if (startupCmd is PdOpenArticleCommand)
                {
                    var cmd = (PdOpenArticleCommand)startupCmd;
                    messenger.Publish(new UserActionMsg.ArticleOpenByPathMessage(cmd.Path));
                }
                else if (startupCmd is PdOpenManualCommand)
                {
                    var cmd = (PdOpenManualCommand)startupCmd;
                    messenger.Publish(new UserActionMsg.ManualOpenByPathMessage(cmd.Path));
                }
                else if (startupCmd is PdOpenManualPackageCommand)
                {
                    var cmd = (PdOpenManualPackageCommand)startupCmd;
                    messenger.Publish(new UserActionMsg.ImportManualPackageMessage(cmd.Path) { AskToImport = true });
                }
            }
            catch (Exception ex)
            {
               PDLog.Error(ex, "Startup. Couldn't run cmd.");
            }
        }

        /// <summary>
        /// Opens the app data into CoreGlobal.AppData. On the first failure (retry true), the user
        /// picks OK to rebuild the defaults or Cancel to shut down. It then tries once more with
        /// retry false, so it recurses at most one level. A second failure shows a message and
        /// shuts down with code 0.
        /// </summary>
        private void TryToOpenAppData(string appDataFileName, string userDir, bool retry)
        {
            try
            {
                PDLog.Debug("Startup. Opening app data...");
                CoreGlobal.AppData = SOLVARIO.Common.FileSystem.PdFile.Open<DocumentAppData>(appDataFileName);
                PDLog.Debug("Startup. App data opened.");
            }
            catch (Exception ex)
            {
                PDLog.Error(ex, "Startup. Couldn't open app data.");

                if (retry)
                {
                    if (MessageBox.Show("Application data corrupted. Application will start with initial configuration.", "Application data corrupted", MessageBoxButton.OKCancel)
                        == MessageBoxResult.OK)
                    {
                        this.TryToCreateAppData(userDir);
                    }
                    else
                    {
                       this.Shutdown(0);
                    }
                    this.TryToOpenAppData(appDataFileName, userDir, false);
                }
                else
                {
                    MessageBox.Show("Coudn't initialize applications startup.", "ValteVik", MessageBoxButton.OK);
                    this.Shutdown(0);
                }
            }
        }

        /// <summary>
        /// Writes a fresh app data file into userDir, pointed at the workspaces directory. Any
        /// error is shown to the user and the app shuts down with code 0.
        /// </summary>
        private void TryToCreateAppData(string userDir)
        {
            try
            {
                PDLog.Debug("Startup. No app data found. Creating one...");
                SOLVARIO.Common.FileSystem.PdFile.CreateAppData(userDir, PDEnvironment.WorkspacesDir);
                PDLog.Debug("Startup. App data created.");
            }
            catch (Exception ex)
            {
                PDLog.Error(ex, "Startup. Couldn't create appp data.");
                MessageBox.Show("Coudn't initialize applications startup. Please try again.", "ValteVik", MessageBoxButton.OK);
                this.Shutdown(0);
            }
        }

        /// <summary>
        /// Adds Ctrl+Shift+S to SaveAs. Clearing Redo first leaves exactly Ctrl+Y and Ctrl+Shift+Z
        /// as its gestures.
        /// </summary>
        private void InitAppCommands()
        {
            ApplicationCommands.SaveAs.InputGestures.Add(new KeyGesture(Key.S, ModifierKeys.Control | ModifierKeys.Shift));
            ApplicationCommands.Redo.InputGestures.Clear();
            ApplicationCommands.Redo.InputGestures.Add(new KeyGesture(Key.Y, ModifierKeys.Control));
            ApplicationCommands.Redo.InputGestures.Add(new KeyGesture(Key.Z, ModifierKeys.Control | ModifierKeys.Shift));
        }

        #endregion

        #region Cleanup

        /// <summary>
        /// Environment and hotkey cleanup run before the base exit handling.
        /// </summary>
        protected override void OnExit(ExitEventArgs e)
        {
            SOLVARIO.Common.PDEnvironment.TryCleanup();

            HotkeyManager.CleanupAll();

            base.OnExit(e);
        }

        private void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {            
            // ExceptionObject is typed as object, so only real Exception instances are logged.
            var exception = e.ExceptionObject as Exception;
            if (exception != null)
            {
                PDLog.Fatal(exception);
            }

            if (System.Diagnostics.Debugger.IsAttached)
            {
                System.Diagnostics.Debugger.Break();
            }
        }

        private void OnUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            PDLog.Fatal(e.Exception);

            if (System.Diagnostics.Debugger.IsAttached)
            {
                System.Diagnostics.Debugger.Break();
            }

            MessageBox.Show(BelreVia.Metro.Properties.Resources.App_OnUnhandledException_Application_level_error_message, BelreVia.Metro.Properties.Resources.App_OnUnhandledException_Application_level_error_title, MessageBoxButton.OK);

            // Marking the exception handled stops WPF's default crash handling; the app then exits
            // on purpose with code 1.
            e.Handled = true;
            this.Shutdown(1);
        }

        #endregion

    }
}
