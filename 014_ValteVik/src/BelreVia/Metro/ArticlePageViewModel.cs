/*
 * Backs the article page by holding the article, the selected step, the notes toggle and the
 * drawing options, and by exposing named commands and status values to the view. Initialize
 * resolves the messenger and undo manager before InitializeCommands, because the undo and redo
 * commands read the undo manager as they are created. It then sets the values, drawings and
 * message subscriptions and selects the first step. Each step change refreshes the status text and
 * the notes and edit states. Save, undo, redo, rename and workspace navigation go out as messenger
 * messages, while the article menu opens through page navigation.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Media;
using GalaSoft.MvvmLight.Messaging;
using BelreVia.Metro.Controls;
using SOLVARIO.Common;
using static SOLVARIO.Common.DocArticleMessages;
using SOLVARIO.Common.UndoManager;
using SOLVARIO.UI;
using SOLVARIO.UI.Drawing;
using Se7enRedLines;
using Se7enRedLines.Collections;
using Se7enRedLines.UI;
using Se7enRedLines.UI.Command;
using Se7enRedLines.UI.MVVM;
using SOLVARIO.UI.Data;
using static BelreVia.Metro.Messages.Notifications;
using BelreVia.Metro.Properties;

namespace BelreVia.Metro
{
    public class ArticlePageViewModel : PageViewModel
    {
        // Private fields

        private WorkspaceViewModel _workspace = null;
        private ManualViewModel _manual = null;
        private ManualChapterViewModel _chapter = null;
        private ArticleViewModel _article = null;
        private ArticleStepViewModel _selectedStep = null;
        private DrawingOptionsModel _drawingOptions;
        private bool _showNotes;

        // Commands list

        internal const string CommandGoToMenu = "goto.menu";
        internal const string CommandGoToInfo = "goto.info";
        private const string CommandToggleNotes = "stepview.togglenotes";

        /// <summary>
        /// Keys for entries stored with SetValue; ValueScale and ValueCanEdit are public so code
        /// outside this class can name them.
        /// </summary>
        public const string ValueScale = "status.scale";
        public const string ValueCanEdit = "document.canedit";
        private const string ValueStatusText = "status.text";
        private const string ValueStatusTooltip = "status.tooltip";
        private const string ValueStatusNotificatuion = "status.notification";

        /// <summary>
        /// Id of the newest status notification; a notification's timer clears the status text only
        /// if its own id still equals this one.
        /// </summary>
        private string _latestNotificationID;
        private IUndoManager _undoManager;
        private IMessenger _messenger;

        public const string CommandSave = "save";
        public const string CommandUndo = "undo";
        public const string CommandRedo = "redo";
        public const string CommandEditTitle = "edit.title";
        public const string CommandGoToLibrary = "goto.library";
        public const string CommandGoToSettings = "goto.settings";

        // Constructors

        public ArticlePageViewModel() : this(null)
        {
                
        }

        public ArticlePageViewModel(ArticleViewModel article)
        {
            Article = article;
        }
        
        // Public Properties

        public WorkspaceViewModel Workspace
        {
            get { return _workspace; }
            set { Set("Workspace", ref _workspace, value); }
        }

        public ManualViewModel Manual
        {
            get { return _manual; }
            set { Set("Manual", ref _manual, value); }
        }

        public ManualChapterViewModel Chapter
        {
            get { return _chapter; }
            set { Set("Chapter", ref _chapter, value); }
        }

        public ArticleViewModel Article
        {
            get { return _article; }
            set { Set("Article", ref _article, value); }
        }

        public ArticleStepViewModel SelectedStep
        {
            get { return _selectedStep; }
            set
            {
                // OnSelectedStepChanged runs only when Set reports a change, so assigning the step
                // that is already selected does not repeat the status and command updates.
                if (Set("SelectedStep", ref _selectedStep, value))
                {
                    OnSelectedStepChanged();
                }
            }
        }

        public DrawingOptionsModel DrawingOptions
        {
            get { return _drawingOptions; }
            set { Set("DrawingOptions", ref _drawingOptions, value); }
        }

        public bool ShowNotes
        {
            get { return _showNotes; }
            set { Set("ShowNotes", ref _showNotes, value); }
        }

        protected override void Initialize()
        {
            base.Initialize();

            var ioc = PDRuntimeContext.Current.IoC;

            _messenger = ioc.Resolve<IMessenger>();
            _undoManager = ioc.Resolve<IUndoManager>();

            InitializeCommands();

            // Assigned to the field rather than the property, so no ShowNotes change notice is
            // raised; the stored preference is just the starting state.
            _showNotes = CoreGlobal.AppData.Options.UI.NotesShow;

            InitializeValues();
            InitilizeDrawings();

            
            _messenger.SubscribeInContext<ApplicationNotificationMessage>(this, OnNewNotification);
            _messenger.SubscribeInContext<OnStepMediaImageChangedMessage>(this, OnStepModified);
            _messenger.SubscribeInContext<UINavigationMsg.GoToArticleMessage>(this, GoToArticleMenu);

            // If the article has no steps, assigning null over a field that is already null may
            // not count as a change in Set, so the explicit call below still sets the empty status
            // and the disabled command states.
            SelectedStep = Article.Steps.FirstOrDefault();
            
            if (SelectedStep == null)
            {
                OnSelectedStepChanged();
            }

          
            // Undo and redo took their enabled state from the undo manager when they were created;
            // this handler keeps them current after every later change.
            _undoManager.Changed += (sender, args) => UpdateUndoRedo();

            AddCommand(CommandGoToLibrary, GoToLibrary);
            AddCommand(CommandGoToSettings, GoToSettings);
        }

        private void GoToSettings()
        {
            _messenger.Publish(new UINavigationMsg.GoToWorkspaceMessage(UINavWorkspaceTarget.SettingsGeneral));
        }

        private void GoToLibrary()
        {
            _messenger.Publish(new UINavigationMsg.GoToWorkspaceMessage(UINavWorkspaceTarget.Guides));
        }

        /// <summary>
        /// Messages from elsewhere open the article menu at any target with their extra data,
        /// through the same path the local menu commands use.
        /// </summary>
        private void GoToArticleMenu(UINavigationMsg.GoToArticleMessage e)
        {
            GoToMenu(e.Target, e.ExtraData);
        }

        /// <summary>
        /// A change to a step's image can add or remove its path, so the edit and notes states are
        /// worked out again.
        /// </summary>
        private void OnStepModified(OnStepMediaImageChangedMessage obj)
        {
            RefreshCommandsState();
        }

        private void InitializeCommands()
        {
            AddCommand(CommandGoToMenu, GoToMenu);
            AddCommand(CommandGoToInfo, GoToInfo);
            AddCommand(CommandSave, DoMenuSave);
            AddCommand(CommandToggleNotes, () =>
            {
                // The toggle also saves the choice, and OnSelectedStepChanged reads it back, so
                // the setting carries over when another step is selected.
                ShowNotes = !ShowNotes;
                CoreGlobal.AppData.Options.UI.NotesShow = ShowNotes;
            });
            
            // Undo and redo are forwarded as messages in this page's context rather than run
            // against the undo manager directly.
            AddCommand(CommandUndo, () => _messenger.PublishInContext(new UserActionMsg.DoUndoMessage()), _undoManager.CanUndo, true);
            AddCommand(CommandRedo, () => _messenger.PublishInContext(new UserActionMsg.DoRedoMessage()), _undoManager.CanRedo, true);
            AddCommand(CommandEditTitle, DoEditTitle);
        }

        private void InitializeValues()
        {
            // Scale starts at 100.0, and editing stays off until RefreshCommandsState finds a
            // selected step whose image has a path.
            SetValue(ValueScale, 100.0);

            SetValue(ValueCanEdit, false);
            SetValue(ValueStatusText, string.Empty);
            SetValue(ValueStatusTooltip, string.Empty);
            SetValue(ValueStatusNotificatuion, string.Empty);
        }

        // Private Methods

        private void UpdateUndoRedo()
        {
            ChangeCommandState(CommandUndo, _undoManager.CanUndo);
            ChangeCommandState(CommandRedo, _undoManager.CanRedo);
        }

        private void UpdateStatusText()
        {
            if (SelectedStep == null)
            {
                SetValue(ValueStatusText, string.Empty);
                SetValue(ValueStatusTooltip, string.Empty);
                return;
            }

            // Position is one-based. With five steps and the third selected, IndexOf returns 2, so
            // the format receives 3 and 5. The status text and its tooltip show the same string.
            string statusText = string.Format(Resources.MainPage_StatusBar_SelectedSlide_0_1, Article.Steps.IndexOf(SelectedStep) + 1, Article.Steps.Count);

            SetValue(ValueStatusText, statusText);
            SetValue(ValueStatusTooltip, statusText);
        }

        private void OnNewNotification(ApplicationNotificationMessage e)
        {
            // Invoke runs the body on the dispatcher's thread, so the status value is set there
            // and the Forms timer is created and ticks there.
            Dispatcher.Invoke(new Action(() =>
            {
                var notificationId = Guid.NewGuid().ToString();
                _latestNotificationID = notificationId;

                SetValue(ValueStatusNotificatuion, e.Notification);

                var notificationTimer = new Timer();

                // Each timer fires once, disposes itself and clears the text only if no newer
                // notice has arrived. Example: A is shown for 3000 ms and B arrives 1000 ms later,
                // also for 3000 ms. A's tick at 3000 ms sees a different id and leaves B alone,
                // and B's tick clears the text at 4000 ms.
                notificationTimer.Tick += (sender, args) =>
                {
                    notificationTimer.Dispose();

                    if (notificationId == _latestNotificationID)
                    {
                        SetValue(ValueStatusNotificatuion, string.Empty);
                    }
                };

                // NotificationTimeMsec is the display time in milliseconds; the Forms timer does
                // not accept an interval below 1.
                notificationTimer.Interval = e.NotificationTimeMsec;
                notificationTimer.Start();
            }));
        }

        private void DoMenuSave()
        {
           Commands[CommandSave].IsChecked = false;
           _messenger.PublishInContext(new UserActionMsg.ArticleFlushMessage());
        }

        public override void OnNavigatedTo(object extraData = null)
        {
            base.OnNavigatedTo(extraData);
        }

        private void OnSelectedStepChanged()
        {
            // With no step selected, notes are hidden whatever the saved preference is; otherwise
            // the saved preference is applied again.
            if (SelectedStep == null)
            {
                ShowNotes = false;
            }
            else
            {
                var uiVisibility = CoreGlobal.AppData.Options.UI;

                ShowNotes = uiVisibility.NotesShow;
            }

            UpdateStatusText();
            RefreshCommandsState();
        }

        protected void RefreshCommandsState()
        {
            var selectedStep = SelectedStep;

            // There are three cases. With no step, both editing and the notes toggle are off. With
            // a step whose image or image path is null, notes can be toggled but editing stays
            // off. Only a step with an image path enables both.
            if (selectedStep == null || selectedStep.Image == null || selectedStep.Image.Path == null)
            {
                SetValue(ValueCanEdit, false);

                ChangeCommandState(CommandToggleNotes, selectedStep != null, true);
            }
            else
            {
                ChangeCommandState(CommandToggleNotes, true, true);
                SetValue(ValueCanEdit, true);
            }
        }

        protected void InitilizeDrawings()
        {
            // Drawing starts with the line tool and defaults taken from the "line" entry of
            // UIConstants.DefaultDrawingOptions, and the change handler is attached only after the
            // model is assigned.
            DrawingOptions = new DrawingOptionsModel()
            {
                DrawingTool = DrawingTool.Line,
                DrawingDefaults = UIConstants.DefaultDrawingOptions["line"].Clone()
            };
            
            DrawingOptions.PropertyChanged += ActiveColorPropertyChanged;
        }

        private void ActiveColorPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// The menu and info commands both open the article menu at the Info target.
        /// </summary>
        private void GoToMenu()
        {
            GoToMenu(UINavArticleTarget.Info);
        }

        private void GoToInfo()
        {
            GoToMenu(UINavArticleTarget.Info);
        }

        private void GoToMenu(UINavArticleTarget target = UINavArticleTarget.Info, object extraData = null)
        {
            // When Page has no NavigationService the request is dropped without any message or
            // error.
            if (Page.NavigationService == null)
            {
                return;
            }

            // The article, target and extra data go along as navigation extra data, keyed
            // "article", "target" and "extraData".
            Page.NavigationService.Navigate(new ArticleMenuPage(), new Dictionary<string, object>
            {
                {"article", Article},
                {"target", target},
                {"extraData", extraData}
            });
        }

        
        private void DoEditTitle()
        {
            // A publish that throws is logged and swallowed, so the rename command never raises
            // into the UI.
            try
            {
                _messenger.Publish(new UserActionMsg.RenameArticleMessage(Article.OriginalFilePath));
            }
            catch (Exception e)
            {
                PDLog.Error(e);
            }
        }


        #region Design Time

        /// <summary>
        /// Sample data for the designer: three steps, with steps 2 and 3 sharing section2 and
        /// section3 left without steps. Fixed strings fill the status, tooltip and notification
        /// values, because no messenger, options or navigation are used here.
        /// </summary>
        protected override void InitializeDesignTime()
        {
            Workspace = new WorkspaceViewModel("Workspace", DateTime.Now, string.Empty);
            Manual = new ManualViewModel("Manual 1", "Default Description", "Anonimous", DateTime.Now, string.Empty);
            Chapter = new ManualChapterViewModel(Guid.NewGuid(), "Chapter 1");

            ArticleSectionViewModel section1 = new ArticleSectionViewModel(Guid.NewGuid(), "section 11");
            ArticleSectionViewModel section2 = new ArticleSectionViewModel(Guid.NewGuid(), "section 22");
            ArticleSectionViewModel section3 = new ArticleSectionViewModel(Guid.NewGuid(), "section 33");

            ArticleStepViewModel step1 = new ArticleStepViewModel(Guid.NewGuid())
            {
                Number = "1",
                Title = "step 1",
                Description = "step 1 description",
                Image = new ArticleMediaImageViewModel(@"C:\images\image1.png", System.Drawing.Imaging.ImageFormat.Jpeg),
                Section = section1
            };

            ArticleStepViewModel step2 = new ArticleStepViewModel(Guid.NewGuid())
            {
                Number = "2",
                Title = "step 2",
                Description = "step 2 description",
                Image = new ArticleMediaImageViewModel(@"C:\images\image2.png", System.Drawing.Imaging.ImageFormat.Jpeg),
                Section = section2
            };

            ArticleStepViewModel step3 = new ArticleStepViewModel(Guid.NewGuid())
            {
                Number = "3",
                Title = "step 3",
                Description = "step 3 description",
                Image = new ArticleMediaImageViewModel(@"C:\images\image3.png", System.Drawing.Imaging.ImageFormat.Jpeg),
                Section = section2
            };

            Article = new ArticleViewModel("Lorem ipsum dolor sit amet, consectetur adipiscing elit. Praesent placerat luctus interdum. Sed lacinia blandit neque. Sed convallis nullam.", "some description", "Author name", DateTime.Now, String.Empty)
            {
                Title = "Lorem ipsum dolor sit amet",
                Steps = new ObservableCollection<ArticleStepViewModel>(new ArticleStepViewModel[]
                {
                    step1,
                    step2,
                    step3
                }),
                Sections = new ObservableCollection<ArticleSectionViewModel>(new []
                {
                    section1,
                    section2,
                    section3
                })
            };

            Article.Title = "Lorem ipsum dolor sit amet";

            ShowNotes = true;

            SetValue(ValueScale, 100.0);

            DrawingOptions = new DrawingOptionsModel()
            {
                DrawingTool = DrawingTool.Line
            };

            SetValue(ValueStatusText, "design time status");
            SetValue(ValueStatusTooltip, "design time tooltip");
            SetValue(ValueStatusNotificatuion, "notification");
        }

        #endregion
    }
}
