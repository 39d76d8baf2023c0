/*
 * Builds runtime contexts and opens the main workspace and the article windows on top of them.
 * OpenWorkspace sets up the main context on the calling thread in two steps. It first registers
 * the shared services and starts the message listeners. It then publishes an open message for the
 * current workspace, or exits when there is none. OpenArticle reuses an existing window for the
 * same path, or starts a new STA thread that gets its own context, service registrations copied
 * from the main context, and its own dispatcher loop. The static _hotkeyArticle field is
 * recomputed whenever article contexts come or go.
 */
using OSHelper = SOLVARIO.Core.OSHelper;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Linq.Expressions;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Drawing = System.Drawing;
using SOLVARIO.Capturing;
using SOLVARIO.Common;
using GalaSoft.MvvmLight.Messaging;
using SOLVARIO.Common.App;
using SOLVARIO.Common.Data;
using SOLVARIO.Common.Job;
using SOLVARIO.Core.Messaging;
using SOLVARIO.Core.Services;
using SOLVARIO.Core.UI;
using SOLVARIO.UI.Data;
using Se7enRedLines;
using System.Windows.Threading;
using SOLVARIO.Common.Localization;
using SOLVARIO.Common.UndoManager;
using Bobasoft.Serialization;
using IMessenger = GalaSoft.MvvmLight.Messaging.IMessenger;
using DefaultUndoManager = SOLVARIO.Core.UndoManager.DefaultUndoManager;
using PDSettings = SOLVARIO.Common.PDSettings;
using SOLVARIO.Outputs.Remote.Confluence;
using SOLVARIO.Outputs.Remote.EasyDita;
using SOLVARIO.Outputs.Remote.HowTo;
using SOLVARIO.Outputs.Remote.SharePoint;
using SOLVARIO.Outputs.Remote.Wordpress;
using BelreVia.Metro.MessageBoxes;
using BelreVia.Metro.Services;
using System.Drawing.Imaging;
using Job = BelreVia.Metro.Job;

namespace BelreVia.Metro
{
    /// <summary>
    /// Manages all processing documentor windows.
    /// Knows how to configure and open each window.
    /// Knows how to prepare environments for every window.
    /// </summary>
    public static class PDWindowManager
    {
        /// <summary>
        /// The article window currently subscribed through SubscribeToEvents. It is non-null only
        /// while exactly one article context exists. Each article thread reads and writes it.
        /// </summary>
        private static ArticleWindow _hotkeyArticle = null;

        /// <summary>
        /// Must run before any OpenArticle call, because article setup resolves its shared services
        /// from the main context created here.
        /// </summary>
        public static void OpenWorkspace(PdStartupCommand startupCmd)
        {
            // Please do not break thread name. This is needed to have pseudo-STA COM apartment.
            System.Threading.Thread.CurrentThread.Name = Guid.NewGuid().ToString();

            // InitContext has to come first, because PDRuntimeContext.Current is read on the next
            // line and every later step works on that context.
            PDRuntimeContext.InitContext(PDRuntimeContextType.Main, string.Empty, startupCmd);
            var mainRuntime = PDRuntimeContext.Current;
            
            // Registrations must exist before the next step, which resolves IMessenger from the
            // same container.
            InitWorkspaceAsync(mainRuntime);
            InitWorkspaceSync(mainRuntime);
        }

        public static void OpenArticle(string articlePath, PdStartupCommand startupCmd = null)
        {
            // A context that is already open for this path is reused rather than opened a second
            // time.
            var articleRuntime = PDRuntimeContext.FindContextByPath(PDRuntimeContextType.Article, articlePath);
            if(articleRuntime != null)
            {
                // The context exists but has no window yet, for example while its thread is still
                // inside InitArticleEnvironment; nothing is done then.
                if (articleRuntime.Window == null) return;
                         
                // Activate is sent through the article thread's dispatcher, because a WPF window
                // can only be touched on the thread that created it.
                articleRuntime.Dispatcher.Invoke(new Action(() => articleRuntime.Window.Activate()));
                return;
            }

            var thread = new Thread(() =>
            {
                try
                {
                    // Warning! There are over-all shared objects like: Se7enRedLines.Editor.EditableCommandFactory.Instance;
                    // Making Runtime context more stable with them can cause really hard to track bugs, very likely true.
                    // Use SHARED objects with care...
                    // We need main context to reuse some values - services, etc...
                    var mainRuntime = PDRuntimeContext.GetMainContext();
                    // The context is created on this article thread; RemoveCurrentContext later on
                    // the same thread is what takes it away.
                    var runtime = PDRuntimeContext.InitContext(PDRuntimeContextType.Article, articlePath, startupCmd);

                    ArticleWindow w;
                    try
                    {
                        InitArticleEnvironment(mainRuntime, runtime);

                        PDLog.Debug("OpenArticle:: runtime initialized.");

                        w = new ArticleWindow(articlePath);
                        runtime.Window = w;
                    }
                    catch
                    {
                        // If setup or window construction fails, the context is removed before
                        // rethrowing, so the path is not left blocked by a context with no window.
                        PDRuntimeContext.RemoveCurrentContext();
                        throw;
                    }

                    PDLog.Debug("OpenArticle:: window created.");

                    try
                    {
                        w.Initialize();

                        w.Show();
                        w.Activate();

                        // For a capture startup the window is still shown and initialized, and is
                        // then hidden straight away.
                        if (startupCmd is PdArticleCaptureCommand)
                            w.Hide();

                        // Closing the window shuts down its dispatcher. That ends Dispatcher.Run
                        // below, so the finally block can run.
                        w.Closed += (sender2, e2) => w.Dispatcher.InvokeShutdown();

                        // Runs after runtime.Window is set, so the hotkey check can see this
                        // window if it is the only article.
                        OnArticlesRuntimeChanged();

                        PDLog.Debug("OpenArticle:: initialized.");

                        // Blocks this thread and pumps its messages until InvokeShutdown is
                        // called.
                        System.Windows.Threading.Dispatcher.Run();
                    }
                    finally
                    {
                        PDLog.Debug("OpenArticle:: cleaning up...");

                        // The context is removed before OnArticlesRuntimeChanged, so the count
                        // leaves out the closing article. For example, when one of two open
                        // articles closes, the count becomes 1 and the remaining window is
                        // subscribed.
                        PDRuntimeContext.RemoveCurrentContext();
                        try
                        {
                            OnArticlesRuntimeChanged();
                            w.Cleanup();
                            w.Dispatcher.InvokeShutdown();
                            PDLog.Debug("OpenArticle:: cleaned up.");
                        }
                        catch (Exception exc)
                        {
                            PDLog.Error(exc, "OpenArticle:: Cound't cleanup completelly.");
                        }
                    }
                }
                catch (Exception e)
                {
                    PDLog.Error(e, "OpenArticle:: Article couldn't be opened successfully.");
                }
            }) { Name = Guid.NewGuid().ToString() };
            // WPF windows need an STA thread. Being a background thread, it will not keep the
            // process alive on its own.
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
        }

        private static void OnArticlesRuntimeChanged()
        {
            var articlesRuntimes = PDRuntimeContext.ArticleContexts;
            // With 0 articles, or with 2 or more, any subscribed window is unsubscribed and the
            // field is cleared.
            if (articlesRuntimes.Length > 1 || articlesRuntimes.Length == 0)
            {
                // Ok, we don't need hot key here now.
                if (_hotkeyArticle != null)
                {
                    var hotkeyArticle = _hotkeyArticle;
                    // Once the dispatcher is shutting down or has shut down, Invoke cannot run the
                    // call on that thread, so the unsubscribe is called directly.
                    if (hotkeyArticle.Dispatcher.HasShutdownFinished || hotkeyArticle.Dispatcher.HasShutdownStarted)
                    {
                        hotkeyArticle.UnsubscribeFromEvents();
                    }
                    else
                    {
                        hotkeyArticle.Dispatcher.Invoke(new Action(hotkeyArticle.UnsubscribeFromEvents));
                    }
                }

                _hotkeyArticle = null;
                return;
            }

            if (articlesRuntimes.Length == 1)
            {
                var articleRuntime = articlesRuntimes[0];
                // The null check stops the same window from being subscribed again when this runs
                // several times while one article stays open.
                if (articleRuntime.Window is ArticleWindow && _hotkeyArticle == null)
                {
                    var window = (ArticleWindow)articleRuntime.Window;
                    _hotkeyArticle = window;
                    window.Dispatcher.Invoke(new Action(window.SubscribeToEvents));
                }
            }
        }

        private static PDRuntimeContext InitWorkspaceAsync(PDRuntimeContext runtime)
        {
            InitMainEnvironment(runtime);

            return runtime;
        }

        private static PDRuntimeContext InitWorkspaceSync(PDRuntimeContext runtime)
        {
            // Only the first workspace flagged IsCurrent is opened.
            var firstWorkspace = CoreGlobal.AppData.Workspaces.FirstOrDefault(w => w.IsCurrent);
            if (firstWorkspace == null)
            {
                PDLog.Error("no workspace");
                PDMessageBox.Error("Error", "Create workspace to continue working with ValteVik.");
                // The process ends with exit code 0 after the error box is dismissed.
                Environment.Exit(0);
            }

            var messenger = runtime.IoC.Resolve<IMessenger>();

            if (!File.Exists(firstWorkspace.Path))
            {
                PDLog.Error("can\'t find workspace at: " + firstWorkspace.Path);
                PDMessageBox.Error("ValteVik", "Couldn\'t find workspace.");
                Environment.Exit(0);
            }

            // The workspace is opened by whoever handles this message, not in this method.
            messenger.Publish(new UserActionMsg.OpenWorkspaceMessage(firstWorkspace.Path));
            
            return runtime;
        }

        private static void InitMainEnvironment(PDRuntimeContext runtime)
        {
            PDEnvironment.TryCleanup();

            // will be shared within all contexts
            var ioc = runtime.IoC;
            // A named singleton; InitArticleEnvironment looks it up by the same "crypto" name.
            ioc.Register<IConverter, PDSettings.CryptoJsonConverter>(Lifetime.Singleton, "crypto");

            // The shared Messenger.Default instance is registered, so messages published in one
            // context can reach subscribers in the others.
            ioc.Register<IMessenger>(Messenger.Default);
            ioc.Register<IUndoManager, DefaultUndoManager>();
            ioc.Register<ILicenseService, DefaultLicenseService>();
            ioc.Register<SOLVARIO.Core.PDSettings.ISettingsManager, SOLVARIO.Core.PDSettings.SettingsManager>();

            ioc.Register<IJobManager, Job.QueuedJobManager>();

            ioc.Register<IConfluenceProviderFactory, DefaultConfluenceProviderFactory>();
            ioc.Register<IEasyDitaProviderFactory, DefaultEasyDitaProviderFactory>();
            ioc.Register<IWordPressProviderFactory, DefaultWordPressProviderFactory>();
            ioc.Register<IHowToProviderFactory, DefaultHowToProviderFactory>();
            ioc.Register<ISharePointProviderFactory, DefaultSharePointProviderFactory>();

            ioc.Register<IScreenshotProvider, ScreenshotProvider>();
            ioc.Register<IScreenshotRecorder, ScreenshotRecorder>();
            ioc.Register<ISoundManager, SoundManager>();
            ioc.Register<IMessageBoxService, MessageBoxService>();

            // The service is initialized before registration, so anyone who resolves it gets an
            // instance that is ready to use.
            var localizationSrv = new LocalizationService();
            localizationSrv.Initialize();
            ioc.Register(localizationSrv);

            // Listeners are resolved only after all registrations above, so their dependencies can
            // be found in the container.
            RegisterWorkspaceListeners(runtime);

            CoreGlobal.AuthenticatedUser = new UserProfileEntity {UserName = OSHelper.GetOSUserName()};
        }

        private static void RegisterWorkspaceListeners(PDRuntimeContext runtime)
        {
            // Register message listeners...
            var properties = runtime.Properties;
            var ioc = runtime.IoC;
            // The listeners are resolved from the main container and stored in the context
            // properties under "msglisteners" before they are started.
            BaseMessageListener[] listeners = 
            {
                ioc.Resolve<WorkspaceMessageListener>(),
                ioc.Resolve<ManualUserActionMessageListener>(),
                ioc.Resolve<ManualMessageListener>()
            };

            properties.Add("msglisteners", listeners);

            foreach (var listener in listeners)
            {
                listener.Start();
            }
        }

        /// <summary>
        /// Each article container receives the main container's instances, so services such as the
        /// messenger and the job manager are shared across articles.
        /// </summary>
        private static void InitArticleEnvironment(PDRuntimeContext mainRuntime, PDRuntimeContext runtime)
        {
            // Articles shared services are in mainRuntime, all other per-article services/settings are in runtime.
            var mainIoc = mainRuntime.IoC;
            var ioc = runtime.IoC;
            ioc.Register(mainIoc.Resolve<IConverter>("crypto"), "crypto");
            ioc.Register(mainIoc.Resolve<IMessenger>());
            ioc.Register(mainIoc.Resolve<ILicenseService>());
            ioc.Register(mainIoc.Resolve<IJobManager>());
            // Besides the shared job manager, each article gets its own singleton job manager
            // under the "priority" name.
            ioc.Register<IJobManager, ReprioritizableJobManager>(Lifetime.Singleton, "priority");

            ioc.Register(mainIoc.Resolve<IConfluenceProviderFactory>());
            ioc.Register(mainIoc.Resolve<IEasyDitaProviderFactory>());
            ioc.Register(mainIoc.Resolve<IWordPressProviderFactory>());
            ioc.Register(mainIoc.Resolve<IHowToProviderFactory>());
            ioc.Register(mainIoc.Resolve<ISharePointProviderFactory>());

            ioc.Register(mainIoc.Resolve<IScreenshotProvider>());
            ioc.Register(mainIoc.Resolve<IScreenshotRecorder>());
            ioc.Register(mainIoc.Resolve<ISoundManager>());
            ioc.Register(mainIoc.Resolve<IMessageBoxService>());
            ioc.Register(mainIoc.Resolve<LocalizationService>());
            // The undo manager is registered by type in the article container rather than copied
            // from the main container's instance.
            ioc.Register<IUndoManager, DefaultUndoManager>();
        }
    }
}
