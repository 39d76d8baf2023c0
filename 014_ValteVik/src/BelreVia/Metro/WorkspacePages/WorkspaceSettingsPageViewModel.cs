/*
 * Backs the workspace settings page by exposing app data, options, the option lists and the
 * selected settings tab to bindings, and by capturing new hotkeys. Initialize builds the view
 * models from CoreGlobal.AppData, registers the commands and the option-changed event, and
 * subscribes to workspace navigation messages. A hotkey edit begins in DoHotkeyChange, which
 * pauses HotkeyManager and hooks the global key-down event. Keystrokes then become gestures until
 * Enter applies the edit through DoHotkeyApply or Escape cancels it through DoHotkeyCancel.
 * _editHotkey is the shared state that records which hotkey is being edited. Leaving the page
 * cancels any open edit and then writes AppData to file.
 */
using System;
using System.Net.Mime;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GalaSoft.MvvmLight.Messaging;
using SOLVARIO.Common;
using SOLVARIO.Common.Data;
using SOLVARIO.Common.FileSystem;
using SOLVARIO.Common.Localization;
using SOLVARIO.UI;
using SOLVARIO.UI.Data;
using Se7enRedLines.UI;
using Se7enRedLines.UI.MVVM;
using SOLVARIO.Core.UI;
using System.Linq;
using System.Windows.Forms.VisualStyles;

namespace BelreVia.Metro.WorkspacePages
{
    public class WorkspaceSettingsPageViewModel : PageViewModel
    {
        private AppDataViewModel _appData;
        private AppDataOptionsViewModel _options;
        private UINavWorkspaceTarget _navigationTarget;

        private string _appVersion;

        public AppDataViewModel AppData
        {
            get { return _appData; }
            set { Set("AppData", ref _appData, value); }
        }

        public AppDataOptionsViewModel Options
        {
            get { return _options; }
            set { Set("Options", ref _options, value); }
        }

        public UINavWorkspaceTarget NavigationTarget
        {
            get { return _navigationTarget; }
            set { Set("NavigationTarget", ref _navigationTarget, value); }
        }

        public string AppVersion
        {
            get { return _appVersion; }
            set { Set("AppVersion", ref _appVersion, value); }
        }

        /// <summary>
        /// Lists offered by the page's option controls; Initialize fills them once and they do not
        /// raise change notifications.
        /// </summary>
        public String[] Keys { get; protected set; }
        public int[] FontSize { get; protected set; }
        public String[] RecordingResources { get; protected set; }

        #region Events & Commands

        private const string EventOnOptionChanged = "option.changed";

        private const string CommandHotkeyChange = "hotkey.change";
        private const string CommandHotkeyApply = "hotkey.apply";
        private const string CommandHotkeyCancel = "hotkey.cancel";

        /// <summary>
        /// The single hotkey under edit, or null; DoHotkeyChange sets it, while apply and cancel
        /// clear it.
        /// </summary>
        private HotkeyInfoViewModel _editHotkey = null;
        private IMessenger _messenger;

        #endregion

        #region Init

        /// <summary>
        /// The messenger has to be resolved before the subscription below uses it.
        /// </summary>
        protected override void Initialize()
        {
            InitializeCommands();
            _messenger = PDRuntimeContext.Current.IoC.Resolve<IMessenger>();
            var loc = PDRuntimeContext.Current.IoC.Resolve<LocalizationService>();
            AppData = UITransformer.ToViewModel(CoreGlobal.AppData);
            Options = UIOptionsMapper.ToViewModel(CoreGlobal.AppData.Options);
            // Each key constant is turned into its ToString text so the list holds plain strings.
            Keys = UIConstants.Keys.Select(k => k.ToString()).ToArray();
            FontSize = UIConstants.EditorFontSize;
            // The recording resource choices are the keys of the localization service's Recording
            // dictionary.
            RecordingResources = loc.Recording.Keys.ToArray();

            // Option controls raise option.changed, and each one runs ReMap between the view-model
            // options and the shared AppData options.
            this.AddEvent(EventOnOptionChanged, OnOptionChanged);

            this.AddCommand<HotkeyInfoViewModel>(CommandHotkeyChange, DoHotkeyChange);
            this.AddCommand<HotkeyInfoViewModel>(CommandHotkeyApply, DoHotkeyApply);
            this.AddCommand(CommandHotkeyCancel, DoHotkeyCancel);


            //messages          
            _messenger.Subscribe<UINavigationMsg.GoToWorkspaceMessage>(this, GoToTab);

            // set default
            NavigationTarget = UINavWorkspaceTarget.SettingsGeneral;
            AppVersion = "4.3.0";
        }

        /// <summary>
        /// Navigation messages are marshalled onto the dispatcher before NavigationTarget changes.
        /// The three settings targets map to themselves, and any other target falls back to
        /// SettingsGeneral, so this page only ever shows a settings tab.
        /// </summary>
        private void GoToTab(UINavigationMsg.GoToWorkspaceMessage e)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                switch (e.Target)
                {
                    case UINavWorkspaceTarget.SettingsGeneral:
                        NavigationTarget = UINavWorkspaceTarget.SettingsGeneral;
                        break;
                    case UINavWorkspaceTarget.SettingsIntegrations:
                        NavigationTarget = UINavWorkspaceTarget.SettingsIntegrations;
                        break;
                    case UINavWorkspaceTarget.SettingsWorkspace:
                        NavigationTarget = UINavWorkspaceTarget.SettingsWorkspace;
                        break;
                    default:
                        NavigationTarget = UINavWorkspaceTarget.SettingsGeneral;
                        break;
                }

            }));
        }

        /// <summary>
        /// Also called after a hotkey is applied, so a new hotkey passes through the same ReMap as
        /// any other option change.
        /// </summary>
        private void OnOptionChanged()
        {
            UIOptionsMapper.ReMap(Options, CoreGlobal.AppData.Options);
        }

        /// <summary>
        /// When the user switches from one hotkey to another, the first one is reverted to its
        /// remembered state. Its gesture is cleared so that Enter cannot apply until a real key has
        /// been captured. Registered hotkeys are paused while keys are being captured.
        /// </summary>
        private void DoHotkeyChange(HotkeyInfoViewModel model)
        {
            if (_editHotkey != null)
            {
                _editHotkey.IsEditing = false;
                _editHotkey.RevertState();
            }

            model.IsEditing = true;
            _editHotkey = model;
            _editHotkey.RememberState();
            _editHotkey.Gesture = null;

            HotkeyManager.Pause();
            KeyboardHook.KeyDown += OnGlobalkeyDown;
        }


        /// <summary>
        /// The key hook is removed first so that no further keystrokes change the model while it is
        /// applied.
        /// </summary>
        private void DoHotkeyApply(HotkeyInfoViewModel model)
        {
            KeyboardHook.KeyDown -= OnGlobalkeyDown;

            HotkeyParameters hotkeys = CoreGlobal.AppData.Options.Hotkeys;

            // Remove old
            HotkeyManager.RemoveHotkey(hotkeys.Hotkeys[model.Type]);

            // Create new
            HotkeyInfo info = new HotkeyInfo(model.Name, model.Gesture);
            HotkeyManager.AddHotkey(info);
            hotkeys.Hotkeys[model.Type] = info;

            model.IsEditing = false;
            // The gesture and status are copied back from the new HotkeyInfo so the row shows what
            // was actually registered.
            model.Gesture = info.KeyGesture;
            model.Status = info.Status;
            // Clearing the remembered state stops a later RevertState from restoring the old
            // gesture.
            model.ResetRememberedState();

            _editHotkey = null;
            OnOptionChanged();
            HotkeyManager.Resume();
        }

        /// <summary>
        /// Does nothing when no edit is open, so OnNavigatingFrom can call it unconditionally.
        /// </summary>
        private void DoHotkeyCancel()
        {
            if (_editHotkey != null)
            {
                KeyboardHook.KeyDown -= OnGlobalkeyDown;
                _editHotkey.IsEditing = false;
                _editHotkey.RevertState();
                _editHotkey = null;
                HotkeyManager.Resume();
            }
        }

        private void InitializeCommands()
        {
        }

        #endregion

        #region Mvvm Lifecycle

        public override void OnNavigatedTo(object extraData = null)
        {
            base.OnNavigatedTo(extraData);
            // Non-null extraData is cast to UINavWorkspaceTarget, and a value of any other type
            // throws InvalidCastException.
            if (extraData != null)
            {
                NavigationTarget = (UINavWorkspaceTarget)extraData;
            }
        }

        public override void OnNavigatingFrom(object extraData = null)
        {
            base.OnNavigatingFrom(extraData);
            // Cancelling first reverts an unapplied gesture before AppData is flushed, so an
            // unfinished capture is never saved.
            DoHotkeyCancel();
            PdFile.Flush(CoreGlobal.AppData);
        }

        #endregion

        #region Special Hotkey Management

        private void OnGlobalkeyDown(object sender, KeyEventArgs e)
        {
            OnGloballKeyDownDispatched(e);
        }

        private void OnGloballKeyDownDispatched(KeyEventArgs e)
        {
            // A hook left over after the edit has ended removes itself and ignores the key.
            if (_editHotkey == null)
            {
                KeyboardHook.KeyDown -= OnGlobalkeyDown;
                return;
            }

            // A modifier pressed on its own is ignored, so the gesture waits for the main key;
            // holding Ctrl and then pressing S records Ctrl+S.
            if (e.Key == Key.RightAlt || e.Key == Key.RightCtrl || e.Key == Key.RightShift || e.Key == Key.LeftAlt || e.Key == Key.LeftCtrl || e.Key == Key.LeftShift)
                return;

            // Escape and Enter act as controls only without modifiers, so Ctrl+Enter is captured
            // as a gesture instead.
            if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
            {
                if (e.Key == Key.Escape)
                {
                    DoHotkeyCancel();
                    e.Handled = true;
                    return;
                }
                else if (e.Key == Key.Enter && _editHotkey.Gesture != null)
                {
                    DoHotkeyApply(_editHotkey);
                    e.Handled = true;
                    return;
                }
            }

            KeyGesture newGesture = null;
            // WPF's KeyGesture constructor throws for combinations it rejects, such as a plain
            // letter with no modifier; the key is then ignored and the previous gesture is kept.
            try
            {
                newGesture = new KeyGesture(e.Key, e.KeyboardDevice.Modifiers);
            }
            catch (Exception)
            {
            }

            if (newGesture != null)
            {
                _editHotkey.Gesture = newGesture;
                _editHotkey.Status = HotkeyStatus.Ok;
                e.Handled = true;
            }
        }

        #endregion

        #region Debugging

        /// <summary>
        /// Fills the properties with fixed sample data so the designer shows a populated page
        /// without the runtime services used in Initialize.
        /// </summary>
        protected override void InitializeDesignTime()
        {

            Options = UIOptionsMapper.ToViewModel(SOLVARIO.Common.Data.DocumentAppDataOptions.Default);

            Options.Capturing.CaptureOnMouseUpAfterTimeout.IsChecked = true;
            Options.Capturing.CaptureOnMouseUpAfterTimeout.Value = TimeSpan.FromMilliseconds(325);
            Options.Capturing.LeftClickCaptureDelay = TimeSpan.FromMilliseconds(425);
            Options.Capturing.RightClickCaptureDelay = TimeSpan.FromMilliseconds(360);

            FontSize = UIConstants.EditorFontSize;

            AppData = new AppDataViewModel
            {
                CurrentWorkspace = new WorkspaceViewModel("Workspace 1", DateTime.Now, @"c:\folder1\file1.name") { RootDir = "c:\\folder1" },
                Workspaces =
                {
                    new WorkspaceViewModel("Workspace 2", DateTime.Now, @"c:\folder2\file2.name") { RootDir = "c:\\folder2" },
                    new WorkspaceViewModel("Workspace 3", DateTime.Now, @"c:\folder3\file3.name") { RootDir = "c:\\folder3" }
                }
            };

            RecordingResources = new[] { "en", "de" };

            Options.Capturing.HighlightCursorStyle = HighlightCursorStyle.YellowCircle;

            AppVersion = "4.3.0";

            NavigationTarget = UINavWorkspaceTarget.SettingsIntegrations;


        }

        #endregion
    }
}
