/*
 * Main window that hosts page navigation in a frame and gates app shutdown. Frame navigation
 * events are forwarded to the leaving page's and the arriving page's models, together with the
 * navigation's extra data. A stopwatch started in the constructor times the session. On close, an
 * unsaved open article cancels the close; otherwise the session length is sent to analytics and
 * the app data is flushed.
 */
namespace BelreVia.Metro
{
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Navigation;


    using SOLVARIO.Common;
    using SOLVARIO.Common.Data;
using SOLVARIO.Common.FileSystem;
using Segment;
using System.Diagnostics;

    using Se7enRedLines.UI.MVVM;

    using GalaSoft.MvvmLight;

    using Segment.Model;

    public partial class MainWindow
    {
        /// <summary>
        /// Runs from construction to a permitted close, so its elapsed time is the session length.
        /// </summary>
        Stopwatch _appAlive = new Stopwatch();

        #region ctor

        public MainWindow()
        {
            this.InitializeComponent();

            this.Model = new MainWindowViewModel();

            // Navigating fires while the old content is still in the frame, so the current content
            // is the page being left.
            this.mainframe.NavigationService.Navigating += (sender, args) =>
            {
                var pageBase = this.mainframe.NavigationService.Content as PageBase;
                if (pageBase != null)
                {
                    pageBase.Model.OnNavigatingFrom(args.ExtraData);
                }
            };

            this.mainframe.NavigationService.Navigated += (sender, args) =>
            {
                var pageBase = args.Content as PageBase;
                if (pageBase != null)
                {
                    pageBase.Model.OnNavigatedTo(args.ExtraData);
                }
            };

            // open startup page 
            this.mainframe.Navigate(new StartupPage());

            _appAlive.Start();
        }

        #endregion

        #region Cleanup

        protected override void OnClosing(CancelEventArgs e)
        {
            var articleContexts = PDRuntimeContext.ArticleContexts;
            bool closeApp = true;
            // Each article window is checked on its own dispatcher. The first dirty document is
            // brought to the front and cancels the close.
            if (articleContexts.Length > 0)
            {
                foreach (var articleContext in articleContexts)
                {
                    var articleW = (ArticleWindow)articleContext.Window;
                    // Invoke returns a boxed object, so Equals compares it with true instead of
                    // casting.
                    if (Equals(articleW.Dispatcher.Invoke(new System.Func<object>(
                        () =>
                        {
                            var model = articleW.Model.Document;
                            articleW.Activate();   // выводим изменённую книгу на фронт

                            return model.IsDirty;
                        }
                    )), true))
                    {
                        closeApp = false;
                        break;
                    }
                }
            }

            // A cancelled close returns early, so analytics, the flush and page cleanup are
            // skipped.
            if (!closeApp)
            {
                e.Cancel = true;
                base.OnClosing(e);
                return;
            }
            else
            {
                _appAlive.Stop();

                // exit
                const string eventName = "desktop_app_exit";
                var eventProps = new Segment.Model.Properties();
                // Both properties carry the same elapsed minutes.
                eventProps.Add("value", _appAlive.Elapsed.TotalMinutes);
                eventProps.Add("open_in_min", _appAlive.Elapsed.TotalMinutes);
                ValteVikAnalytics.Track(eventName, eventProps);
                this.Dispatcher.Invoke(new System.Action(Analytics.Dispose));

                PdFile.Flush(CoreGlobal.AppData);
            }            

            // The frame's current page is cleaned up only if it implements ICleanup.
            var workspacePage = mainframe.Content as GalaSoft.MvvmLight.ICleanup;
            if (workspacePage != null)
            {
                workspacePage.Cleanup();
            }

            base.OnClosing(e);
        }

        #endregion
    }
}
