/*
 * Shows the progress and result of one publishing OutputJob, together with the workspace's publish
 * accounts. Initialize resolves a messenger and a job manager, reloads Accounts whenever an
 * account is added, changed or removed, builds OutputJob from the job, and listens for
 * JobStateChanged to remap the job into that same view model on the dispatcher. Five commands open
 * or copy the job's output path once GetPrimaryPath returns one. Closing the window cancels the
 * job through the job manager, and Cleanup detaches the state handler.
 */
using OSHelper = SOLVARIO.Core.OSHelper;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using GalaSoft.MvvmLight.Messaging;
using SOLVARIO.Common;
using SOLVARIO.Common.Data;
using SOLVARIO.Common.Job;
using SOLVARIO.UI.Data;
using SOLVARIO.UI.Data.JobHistory;
using BelreVia.Metro.Models;
using Se7enRedLines.UI.MVVM;

namespace BelreVia.Metro.Dialogs.Publish
{
  public partial class PublishJobDialogViewModel : WindowViewModel
  {
    private ObservableCollection<AccountViewModel> _accounts;
    private OutputJobViewModel _outputJob;
    private string _title;
    private const string CommandExportOpenFile = "export.openfile";
    private const string CommandExportOpenFolder = "export.openfolder";
    private const string CommandExportCopyFile = "export.copyfile";
    private const string CommandExportOpenLink = "export.openlink";
    private const string CommandExportCopyLink = "export.copylink";

    private IMessenger _messenger;
    private readonly OutputJob _job;
    private IJobManager _jobManager;

    public PublishJobDialogViewModel()
    {
    }

    public PublishJobDialogViewModel(string title, OutputJob job)
    {
      Title = title;
      // Accounts is created here because ReloadAccounts, run from Initialize, clears it without a
      // null check.
      _job = job;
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

      var locator = PDRuntimeContext.Current.IoC;
      _messenger = locator.Resolve<IMessenger>();
      _jobManager = locator.Resolve<IJobManager>();


      // Dispatcher.Invoke runs each reload synchronously on the dispatcher's thread, whatever
      // thread the message is sent on.
      _messenger.Subscribe<UIMsg.OnAccountAddedMessage>(this, msg => this.Dispatcher.Invoke(new Action(ReloadAccounts)));
      _messenger.Subscribe<UIMsg.OnAccountChangedMessage>(this, msg => this.Dispatcher.Invoke(new Action(ReloadAccounts)));
      _messenger.Subscribe<UIMsg.OnAccountRemovedMessage>(this, msg => this.Dispatcher.Invoke(new Action(ReloadAccounts)));

      AddCommand(CommandExportOpenFile, DoOpenFile);
      AddCommand(CommandExportOpenFolder, DoOpenFolder);
      AddCommand(CommandExportCopyFile, DoCopyFile);
      AddCommand(CommandExportOpenLink, DoOpenLink);
      AddCommand(CommandExportCopyLink, DoCopyLink);
      ReloadAccounts();

      // OutputJob must exist before the handler is attached, because OnJobStateChanged maps the
      // job into this instance.
      OutputJob = _job.ToViewModel();

      ((JobBase) _job).JobStateChanged += OnJobStateChanged;
    }

    private void OnJobStateChanged(object sender, System.EventArgs eventArgs)
    {
      var job = (OutputJob) sender;
      // BeginInvoke queues the mapping without blocking the job's thread; the existing OutputJob
      // is passed as the target and the result is not assigned.
      Dispatcher.BeginInvoke(new Action(() => UIMapper.ToViewModel(job, OutputJob)));
    }

    public override void Cleanup()
    {
      // After the base cleanup the JobStateChanged handler is removed, so later state changes of
      // the job no longer reach this model.
      base.Cleanup();
      ((JobBase) _job).JobStateChanged -= OnJobStateChanged;
    }

    /// <summary>The job's output (file or link); null while it has none.</summary>
    private string GetPrimaryPath()
    {
      return OutputJob == null || string.IsNullOrEmpty(OutputJob.OutputPath) ? null : OutputJob.OutputPath;
    }

    private void DoOpenFile()
    {
      var path = GetPrimaryPath();
      if (path == null) return;
      OSHelper.OpenFile(path);
    }

    private void DoOpenFolder()
    {
      var path = GetPrimaryPath();
      if (path == null) return;
      OSHelper.OpenFileInFolder(path);
    }

    private void DoCopyFile()
    {
      var path = GetPrimaryPath();
      if (path == null) return;
      ClipboardHelper.CopyObjectToClipboard(path);
    }

    private void DoOpenLink()
    {
      var path = GetPrimaryPath();
      if (path == null) return;
      // new Uri throws UriFormatException when the path is not an absolute URI, for example a
      // plain file name.
      OSHelper.OpenUri(new Uri(path));
    }

    private void DoCopyLink()
    {
      var path = GetPrimaryPath();
      if (path == null) return;
      ClipboardHelper.CopyObjectToClipboard(path);
    }

    private void ReloadAccounts()
    {
      // The list is rebuilt from scratch on every account message.
      Accounts.Clear();
      // Only publish accounts are listed.
      foreach (var account in CoreGlobal.Workspace.Accounts.Where(a => a.Type == ServiceAccountType.Publish))
      {
        Accounts.Add(account.ToViewModel());
      }
    }

    protected override void OnClosed()
    {
      base.OnClosed();

      // Cancel is called with the job's Id on every close, with no check of the job's state.
      _jobManager.Cancel(_job.Id);
    }

    protected override void InitializeDesignTime()
    {
      // Sample account and completed job for the designer.
      Accounts = new ObservableCollection<AccountViewModel>();
      Accounts.Add(new AccountViewModel(Guid.Empty, "Confluence", "demo-team"));

      OutputJob = new OutputJobViewModel(Guid.NewGuid())
      {
        JobState = JobState.Completed,
        OutputPath = "c:\\folder1\\folder2\\output.name"
      };
      Title = "Publish to easyDITA";
    }
  }
}
