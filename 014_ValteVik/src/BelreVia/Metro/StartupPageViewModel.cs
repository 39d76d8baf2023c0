/*
 * Drives the startup page and sends usage analytics. StartupPageViewModel resolves the messenger
 * and license service, subscribes to license, free-feature, workspace, navigation and update
 * messages, and mostly routes handler work through the dispatcher before it updates bindable
 * properties. When the page is navigated to, it requires a loaded workspace, refreshes hotkeys and
 * the workspace view model, checks the license and then replays any article, manual or package
 * command given at startup. ValteVikAnalytics is a static helper that sends Segment events keyed
 * by the license user's email and posts a JSON run-application record over one shared HttpClient.
 */
using GalaSoft.MvvmLight.Messaging;
using Se7enRedLines.UI.MVVM;
using System;
using System.Windows;
using SOLVARIO.Common;
using SOLVARIO.Common.App;
using static SOLVARIO.Common.AppMessages;
using SOLVARIO.Common.Data;
using SOLVARIO.Common.FileSystem;
using SOLVARIO.Core;
using SOLVARIO.Core.Services;
using SOLVARIO.Core.UI;
using SOLVARIO.UI.Data;
using UIMsg = BelreVia.Metro.UIMsg;
using UINavigationMsg = BelreVia.Metro.UINavigationMsg;
using UINavWorkspaceTarget = BelreVia.Metro.UINavWorkspaceTarget;
using UserActionMsg = BelreVia.Metro.UserActionMsg;
using Se7enRedLines;
using SOLVARIO.Common.Logging;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using System.Net.Http;
using System.Net;
using System.Net.Sockets;
using System.Linq;
using System.Net.NetworkInformation;

namespace BelreVia.Metro
{
    public static class ValteVikAnalytics
    {
        /// <summary>
        /// Body serialized to JSON for the run-application endpoint, filled from the user's name
        /// and email.
        /// </summary>
        public class RunApplicationPayload
        {
            public string AccountName { get; set; }
            public string Email { get; set; }
        }

        public static readonly string ValteVikAnalyticsBaseUrl = "https://usage-tracker.example/api";

        /// <summary>
        /// One client is shared by every post. The static constructor adds a JSON Accept header to
        /// its defaults.
        /// </summary>
        static readonly HttpClient _httpClient = new HttpClient();

        /// <summary>
        /// Resolves the first IPv4 address of the local host name and caches it in _ip. Any failure
        /// yields the loopback address, which is cached as well, so later calls reuse the stored
        /// value. This includes a host with no IPv4 address, where First throws.
        /// </summary>
        public static string Ip
        {
            get
            {
                if (string.IsNullOrEmpty(_ip))
                {
                    try
                    {
                        _ip = Dns.GetHostEntry(Dns.GetHostName())
                            .AddressList
                            .First(ip => ip.AddressFamily == AddressFamily.InterNetwork)
                            .ToString();
                    }
                    catch (Exception)
                    {
                        _ip = "127.0.0.1";
                    }
                }

                return _ip;
            }
        }

        static string _ip = null;

        static ValteVikAnalytics()
        {
            _httpClient.DefaultRequestHeaders.Accept.Add(MediaTypeWithQualityHeaderValue.Parse("application/json"));
        }

        /// <summary>
        /// Sends a Segment track event for the current license user, identified by email, with the
        /// IP placed in the event context. Props are passed only when given. With no user nothing
        /// is sent, and any exception is caught and dropped, so analytics does not interrupt the
        /// caller.
        /// </summary>
        public static void Track(string eventName, Segment.Model.Properties props = null)
        {
            try
            {
                var user = PDRuntimeContext.Current.IoC.Resolve<ILicenseService>().User;
                if (null != user)
                {
                    var options = new Segment.Model.Options();
                    options.Context.Add("ip", Ip);

                    if (null != props)
                    {
                        Segment.Analytics.Client.Track(
                            user.Email,
                            eventName,
                            props,
                            options);
                    }
                    else
                    {
                        Segment.Analytics.Client.Track(
                            user.Email,
                            eventName,
                            options);
                    }
                }
            }
            catch (System.Exception ) { }
        }

        /// <summary>
        /// Posts the user's name and email to the run-application endpoint when a license user
        /// exists. Exceptions raised while building or starting the request are swallowed.
        /// </summary>
        public static void TrackRunApp()
        {
            try
            {
                var user = PDRuntimeContext.Current.IoC.Resolve<ILicenseService>().User;
                if (null != user)
                {
                    PostToValteVikAnalytics<RunApplicationPayload>("/account/runapp", new RunApplicationPayload
                    {
                        AccountName = user.Name,
                        Email = user.Email
                    });
                }
            }
            catch (System.Exception ) { }
        }

        /// <summary>
        /// Serializes content with Json.NET into a body typed application/json and posts it to the
        /// base URL joined with endpoint. The returned task is not awaited, so the method returns
        /// once the post has started, and a later network outcome does not reach the caller.
        /// </summary>
        public static void PostToValteVikAnalytics<T>(string endpoint, T content)
        {
            var httpRequest = new HttpRequestMessage
            {
                Content = new StringContent(JsonConvert.SerializeObject(content))
                {
                    Headers = { ContentType = MediaTypeHeaderValue.Parse("application/json") }
                }
            };

            _httpClient.PostAsync(
                requestUri: BuildUri(ValteVikAnalyticsBaseUrl, endpoint),
                content: httpRequest.Content);
        }

        /// <summary>
        /// Uses plain string concatenation, so endpoint needs a leading slash, as in
        /// "/account/runapp", to form a separate path segment.
        /// </summary>
        static Uri BuildUri(string baseUrl, string endpoint)
        {
            return new Uri(baseUrl + endpoint);
        }
    }

    /// <summary>
    /// Page state for the startup screen. Each bindable property raises change notification through
    /// Set.
    /// </summary>
    public class StartupPageViewModel : PageViewModel
    {
        StartupPageTab _activeTab;
        WorkspaceViewModel _workspace;
        LicenseState _licenseState;
        string _licenseTitle;
        string _licenseMoreInfo;
        private string _freeFeaturesCountLabel;
        private bool _isUpdateAvailable;
        private IMessenger _messenger;
        private ILicenseService _licenseService;

        public const string CommandGoToGuides = "goto.guides";
        public const string CommandGoToNewGuide = "goto.newguide";
        public const string CommandGoToLicense = "goto.license";

        public StartupPageTab ActiveTab
        {
            get { return _activeTab; }
            set { Set(ref _activeTab, value); }
        }

        public WorkspaceViewModel Workspace
        {
            get { return _workspace; }
            set { Set(ref _workspace, value); }
        }

        public LicenseState LicenseState
        {
            get { return _licenseState; }
            set { Set(ref _licenseState, value); }
        }

        public string LicenseTitle
        {
            get { return _licenseTitle; }
            set { Set(ref _licenseTitle, value); }
        }

        public string LicenseMoreInfo
        {
            get { return _licenseMoreInfo; }
            set { Set(ref _licenseMoreInfo, value); }
        }

        public string FreeFeaturesCountLabel
        {
            get { return _freeFeaturesCountLabel; }
            set { Set(ref _freeFeaturesCountLabel, value); }
        }

        public bool IsUpdateAvailable
        {
            get { return _isUpdateAvailable; }
            set { Set(ref _isUpdateAvailable, value); }
        }

        /// <summary>
        /// Services are resolved before the subscriptions and commands because the handlers use
        /// _messenger and _licenseService. The two analytics calls run in order through the
        /// dispatcher, so the init event is tracked before the run-application post starts.
        /// </summary>
        protected override void Initialize()
        {
            // resolve stuff
            var ioc = PDRuntimeContext.Current.IoC;
            _messenger = ioc.Resolve<IMessenger>();
            _licenseService = ioc.Resolve<ILicenseService>();

            InitializeCommands();

            _messenger.Subscribe<OnLicenseChangedMessage>(this, OnLicenseChanged);
            _messenger.Subscribe<OnFreeFeaturesInfoChangedMessage>(this, OnFreeFeaturesInfoChanged);

            _messenger.Subscribe<UIMsg.WorkspaceOpenedMessage>(this, OnWorkspaceOpened);
            _messenger.Subscribe<UINavigationMsg.GoToWorkspaceMessage>(this, GoToTab);

            _messenger.Subscribe<UpdateNotificationMessage>(this, OnUpdate);

            Dispatcher.Invoke(new Action(() =>
            {
                ValteVikAnalytics.Track("desktop_app_init");
                ValteVikAnalytics.TrackRunApp();
            }));
        }

        /// <summary>
        /// Maps a navigation target to a tab. Guides and Manuals pick Library, the three settings
        /// targets pick Settings, and License picks License; any other target leaves ActiveTab
        /// unchanged. The main window is brought to the front only when the message asks for it.
        /// </summary>
        private void GoToTab(UINavigationMsg.GoToWorkspaceMessage e)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                switch (e.Target)
                {
                    case UINavWorkspaceTarget.Guides:
                    case UINavWorkspaceTarget.Manuals:
                        ActiveTab = StartupPageTab.Library;
                        break;
                    case UINavWorkspaceTarget.SettingsGeneral:
                    case UINavWorkspaceTarget.SettingsIntegrations:
                    case UINavWorkspaceTarget.SettingsWorkspace:
                        ActiveTab = StartupPageTab.Settings;
                        break;
                    case UINavWorkspaceTarget.License:
                        ActiveTab = StartupPageTab.License;
                        break;
                }

                // makes or not to activate the window
                if (e.ActivateWorkspace)
                {
                    PDRuntimeContext.Current.Window.Activate();
                }
            }));
        }

        /// <summary>
        /// Re-registers hotkeys and rebuilds the workspace view model each time a workspace is
        /// opened. Unlike the other handlers, this one is not routed through the dispatcher.
        /// </summary>
        private void OnWorkspaceOpened(UIMsg.WorkspaceOpenedMessage e)
        {
            InitWorkspace();
        }

        private void OnLicenseChanged(OnLicenseChangedMessage e)
        {
            Dispatcher.Invoke(new Action(CheckLicense));
        }

        private void OnFreeFeaturesInfoChanged(OnFreeFeaturesInfoChangedMessage e)
        {
            Dispatcher.Invoke(new Action(UpdateFreeFeaturesInfo));
        }

        /// <summary>
        /// Copies the update info out of the message and hands it to the overload below on the
        /// dispatcher.
        /// </summary>
        private void OnUpdate(UpdateNotificationMessage e)
        {
            var info = e.UpdateInfo;
            Dispatcher.Invoke(new Action(() => OnUpdate(info)));
        }

        /// <summary>
        /// Refreshes license state and texts, clears the update flag and recounts free features.
        /// When the license forbids using the app, it switches to the License tab.
        /// </summary>
        private void CheckLicense()
        {
            LicenseState = _licenseService.State;
            LicenseUIHelper.GetLicenseText(_licenseService, out var lTitle, out var lInfo);
            LicenseTitle = lTitle;
            LicenseMoreInfo = lInfo;
            IsUpdateAvailable = false;

            UpdateFreeFeaturesInfo();

            if (!_licenseService.CanUseApp)
                GoToTab(new UINavigationMsg.GoToWorkspaceMessage(UINavWorkspaceTarget.License));
        }

        private void UpdateFreeFeaturesInfo()
        {
            FreeFeaturesCountLabel = LicenseUIHelper.GetFreeFeaturesCountLabelText(_licenseService);
        }

        /// <summary>
        /// Null info leaves the page unchanged. Otherwise the update summary replaces the license
        /// detail text until the next CheckLicense overwrites it.
        /// </summary>
        private void OnUpdate(UpdateInfoResult updateInfo)
        {
            if (updateInfo == null) return;
            LicenseMoreInfo = updateInfo.ShortText;
            IsUpdateAvailable = true;
        }

        private void InitializeCommands()
        {
            AddCommand(CommandGoToGuides, GoToGuides);
            AddCommand(CommandGoToNewGuide, GoToNewGuide);
            AddCommand(CommandGoToLicense, GoToLicense);
        }

        /// <summary>
        /// A missing workspace is fatal: an error box is shown and the process exits with code 0
        /// before any setup runs. Otherwise the workspace is prepared before the first-run and
        /// license steps that may open content in it.
        /// </summary>
        public override void OnNavigatedTo(object extraData = null)
        {
            if (CoreGlobal.Workspace == null)
            {
                var message = "Workspace should be initialized. ValteVik will be closed.";
                PDMessageBox.Error("Error", message);

                Environment.Exit(0);
            }

            InitWorkspace();
            InitOnFirstRun();
        }

        /// <summary>
        /// Init first experience for first user run
        /// </summary>
        private void InitOnFirstRun()
        {
            // On first run the bundled help package is imported without a prompt.
            if (CoreGlobal.IsFirstRun)
            {
                // loading help as usual manual in workspace
                _messenger.Publish(new UserActionMsg.ImportManualPackageMessage("assets/help.ssmpackage") { AskToImport = false });
            }

            // The license is checked before any startup command, so a Missing license stops every
            // article, manual or package from opening. Other states, Trial included, continue.
            CheckLicense();

            // don't process further if can't use the app
            if (_licenseService.State == LicenseState.Missing)
                return;

            // if there was article or manual, after validated license show it

            var context = PDRuntimeContext.GetMainContext();
            // Only the three known startup command types are replayed, each as a message carrying
            // its path. A package given at startup asks before importing, unlike the help package.
            if (context.StartupCmd != null)
            {
                if (context.StartupCmd is PdOpenArticleCommand)
                {
                    var cmd = (PdOpenArticleCommand)context.StartupCmd;
                    _messenger.Publish(new UserActionMsg.ArticleOpenByPathMessage(cmd.Path));
                }
                else if (context.StartupCmd is PdOpenManualCommand)
                {
                    var cmd = (PdOpenManualCommand)context.StartupCmd;
                    _messenger.Publish(new UserActionMsg.ManualOpenByPathMessage(cmd.Path));
                }
                else if (context.StartupCmd is PdOpenManualPackageCommand)
                {
                    var cmd = (PdOpenManualPackageCommand)context.StartupCmd;
                    _messenger.Publish(new UserActionMsg.ImportManualPackageMessage(cmd.Path) { AskToImport = true });
                }
            }
        }

        /// <summary>
        /// Saved options may lack the AddNewLink hotkey, so the default is added and the app data
        /// is flushed once; later runs find the key and skip the write. All hotkeys are then
        /// registered again before the workspace data is mapped into Workspace.
        /// </summary>
        private void InitWorkspace()
        {
            // set hotkeys
            var pdHotkeys = CoreGlobal.AppData.Options.Hotkeys;

            // backward comp
            if (!pdHotkeys.Hotkeys.ContainsKey(PdHotkeyType.AddNewLink))
            {
                // assign default hotkey
                pdHotkeys.Hotkeys.Add(PdHotkeyType.AddNewLink, DocumentAppDataOptions.Default.Hotkeys.Hotkeys[PdHotkeyType.AddNewLink]);
                // save
                PdFile.Flush(CoreGlobal.AppData);
            }

            Se7enRedLines.UI.HotkeyManager.ReInitHotkey(pdHotkeys.Hotkeys.Values.ToArray());

            // load workspace
            var wsd = CoreGlobal.Workspace;
            Workspace = WorkspaceMapper.ToViewModel(wsd);
        }

        /// <summary>
        /// Shows one warning when at least one hotkey reports Failed status. An empty array or
        /// fully successful registration shows nothing.
        /// </summary>
        protected void ShowFailedHotkeys(Se7enRedLines.UI.HotkeyInfo[] hotkeys)
        {
            bool hotkeyConflict;
            hotkeyConflict = hotkeys.Where(x => x.Status == Se7enRedLines.UI.HotkeyStatus.Failed).ToArray().Any();

            if (hotkeyConflict)
            {
                string messageString = "Unable to register some hotkeys. Please go to \"Settings\" to select a different hotkey or quit the conficting application and reopen ValteVik";
                // message box
                var message = messageString;
                PDMessageBox.Warning("ValteVik - Hotkey registration failed", message);
            }
        }

        void GoToNewGuide()
        {
            _messenger.Publish(new UserActionMsg.WorkspaceAddSingleMessage());
        }

        void GoToGuides()
        {
            ActiveTab = StartupPageTab.Library;
        }

        /// <summary>
        /// Unlike GoToGuides, the tab change is queued with BeginInvoke and takes effect after the
        /// current dispatcher work completes.
        /// </summary>
        void GoToLicense()
        {
            Dispatcher.BeginInvoke(new Action(() => { ActiveTab = StartupPageTab.License; }));
        }

        #region Design Time

        /// <summary>
        /// Fixed sample values so the designer renders a trial license, an available update and the
        /// quick-start tab.
        /// </summary>
        protected override void InitializeDesignTime()
        {
            Workspace = new WorkspaceViewModel("Workspace", DateTime.Now, String.Empty);
            LicenseState = LicenseState.Trial;
            LicenseTitle = "Activate Now";
            LicenseMoreInfo = "Trial period will expire in 37 days.";
            FreeFeaturesCountLabel = "You have 5 exports/publishes this month";
            ActiveTab = StartupPageTab.QuickStart;
            IsUpdateAvailable = true;
        }
        #endregion
    }
}
