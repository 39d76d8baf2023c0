/*
 * Tracks one output job and offers commands on its result. Initialize resolves the messenger and
 * job manager from the IoC container. It subscribes to account added, changed and removed messages
 * so the Confluence account list is rebuilt on the dispatcher, registers five string-keyed
 * commands and builds the job's view model. Job state changes are marshalled with BeginInvoke to
 * refresh that same view model. Cleanup detaches the state handler, and closing the window asks
 * the job manager to cancel the job by id. Each command works on the job's output path and does
 * nothing while there is none.
 */
using OSHelper = SOLVARIO.Core.OSHelper;
using System.Collections.ObjectModel;
using GalaSoft.MvvmLight.Messaging;
using BelreVia.Metro.Models;
using SOLVARIO.Common;
using SOLVARIO.Common.Data;
using SOLVARIO.Common.Job;
using SOLVARIO.UI.Data;
using SOLVARIO.UI.Data.JobHistory;
using Se7enRedLines;
using Se7enRedLines.UI.MVVM;
using System;
using System.Linq;


namespace BelreVia.Metro.Dialogs.Export
{
    public partial class ExportJobDialogViewModel: WindowViewModel
    {
        /// <summary>
        /// Filled only with Confluence accounts, and rebuilt in place by ReloadAccounts whenever an
        /// account message arrives.
        /// </summary>
        private ObservableCollection<AccountViewModel> _accounts;
        private OutputJobViewModel _outputJob;
        private string _title;
        
        /// <summary>
        /// Keys under which Initialize registers the five actions with AddCommand.
        /// </summary>
        private const string CommandExportOpenFile = "export.openfile";
        private const string CommandExportOpenFolder = "export.openfolder";
        private const string CommandExportCopyFile = "export.copyfile";
        private const string CommandExportOpenLink = "export.openlink";
        private const string CommandExportCopyLink = "export.copylink";

        private IMessenger _messenger;
        /// <summary>
        /// Set only by the two-argument constructor, and read by Initialize, Cleanup and OnClosed.
        /// </summary>
        private readonly OutputJob _job;
        private IJobManager _jobManager;

        /// <summary>
        /// Leaves _job and Accounts unset, while the runtime path of Initialize dereferences both,
        /// so that path relies on the two-argument constructor.
        /// </summary>
        public ExportJobDialogViewModel() {}

        public ExportJobDialogViewModel(string title, OutputJob job)
        {
            Title = title;
            _job = job;

            // Created once here so ReloadAccounts can Clear and Add on the same collection instead
            // of replacing it.
            Accounts = new ObservableCollection<AccountViewModel>();
        }
        
        public ObservableCollection<AccountViewModel> Accounts
        {
            get { return _accounts; }
            set { Set(() => Accounts, ref _accounts, value); }
        }

        public OutputJobViewModel OutputJob
        {
            get { return _outputJob; }
            set { Set(() => OutputJob, ref _outputJob, value); }
        }

        public string Title
        {
            get { return _title; }
            set { Set(() => Title, ref _title, value); }
        }

        protected override void Initialize()
        {
            base.Initialize();

            var ioc = PDRuntimeContext.Current.IoC;
            _messenger = ioc.Resolve<IMessenger>();
            _jobManager = ioc.Resolve<IJobManager>();

            // Invoke runs the reload on the dispatcher's thread and makes the publishing thread
            // wait until the collection has been rebuilt.
            _messenger.Subscribe<UIMsg.OnAccountAddedMessage>(this, msg =>
            {
                Dispatcher.Invoke(new Action(ReloadAccounts));
            });

            _messenger.Subscribe<UIMsg.OnAccountChangedMessage>(this, msg =>
            {
                Dispatcher.Invoke(new Action(ReloadAccounts));
            });

            _messenger.Subscribe<UIMsg.OnAccountRemovedMessage>(this, msg =>
            {
                Dispatcher.Invoke(new Action(ReloadAccounts));
            });
            
            this.AddCommand(CommandExportOpenFile, DoOpenFile);
            this.AddCommand(CommandExportOpenFolder, DoOpenFolder);
            this.AddCommand(CommandExportCopyFile, DoCopyFile);
            this.AddCommand(CommandExportOpenLink, DoOpenLink);
            this.AddCommand(CommandExportCopyLink, DoCopyLink);

            // Fills the list once before any account message has arrived.
            ReloadAccounts();

            // Builds the view model first and subscribes afterwards, so OnJobStateChanged always
            // finds a non-null OutputJob to refresh.
            OutputJob = _job.ToViewModel();
            _job.JobStateChanged += OnJobStateChanged;
        }

        private void OnJobStateChanged(object sender, EventArgs eventArgs)
        {
            // The sender must be an OutputJob, otherwise this cast throws.
            OutputJob job = (OutputJob)sender;
            
            // BeginInvoke queues the refresh without blocking the job's thread, and the existing
            // OutputJob view model is passed to ToViewModel instead of being replaced.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                job.ToViewModel(OutputJob);
            }));
        }

        public override void Cleanup()
        {
            base.Cleanup();

            // Detaches the handler so later state changes no longer call into this view model.
            _job.JobStateChanged -= OnJobStateChanged;
        }

        /// <summary>The job's output (file or link); null while it has none.</summary>
        private string GetPrimaryPath()
        {
          // An empty path counts as no output, so every command then does nothing.
          return OutputJob == null || string.IsNullOrEmpty(OutputJob.OutputPath) ? null : OutputJob.OutputPath;
        }

        private void DoOpenFile()
        {
            var primaryPath = GetPrimaryPath();
            if (primaryPath != null)
                OSHelper.OpenFile(primaryPath);
        }

        private void DoOpenFolder()
        {
            var primaryPath = GetPrimaryPath();
            if (primaryPath != null)
                OSHelper.OpenFileInFolder(primaryPath);
        }

        private void DoCopyFile()
        {
            var primaryPath = GetPrimaryPath();
            if (primaryPath != null)
                ClipboardHelper.CopyObjectToClipboard(primaryPath);
        }

        private void DoOpenLink()
        {
            var primaryPath = GetPrimaryPath();
            // If the path is not an absolute URI, the Uri constructor throws.
            if (primaryPath != null)
                OSHelper.OpenUri(new Uri(primaryPath));
        }

        private void DoCopyLink()
        {
            var primaryPath = GetPrimaryPath();
            // Copies the same string that DoCopyFile copies.
            if (primaryPath != null)
                ClipboardHelper.CopyObjectToClipboard(primaryPath);
        }

        private void ReloadAccounts()
        {
            Accounts.Clear();

            // Only ConfluenceAccount entries are kept, and other account types in the workspace
            // are skipped.
            foreach (var atlassianAccount in CoreGlobal.Workspace.Accounts.Where(a => a is ConfluenceAccount))
            {
                Accounts.Add(atlassianAccount.ToViewModel());
            }
        }

        protected override void OnClosed()
        {
            base.OnClosed();

            // Cancels the job by id whenever the window closes; no job state is checked here.
            this._jobManager.Cancel(_job.Id);
        }

        protected override void InitializeDesignTime()
        {
            // Sample data for the designer, which uses neither the IoC container nor a job.
            Accounts = new ObservableCollection<AccountViewModel>();
            Accounts.Add(new AccountViewModel(Guid.Empty, "Confluence", "calremex"));

            OutputJob = new OutputJobViewModel(Guid.NewGuid())
            {
                JobState = JobState.Failed,
                OutputPath = "c:\\folder1\\folder2\\output.name"
            };

            Title = "Export to Word";
        }
    }
}
