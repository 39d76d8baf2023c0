using System;
using SOLVARIO.Common.Data;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using BelreVia.Metro.Dialogs.Confluence;
using BelreVia.Metro.Dialogs.EasyDita;
using BelreVia.Metro.Dialogs.HowTo;
using BelreVia.Metro.Dialogs.Publish;
using BelreVia.Metro.Dialogs.SharePoint;
using BelreVia.Metro.Dialogs.WordPress;
using BelreVia.Metro.Models;
using GalaSoft.MvvmLight.Messaging;
using SOLVARIO.Common;
using static SOLVARIO.Common.AppMessages;
using SOLVARIO.Common.FileSystem;
using SOLVARIO.Common.Job;
using SOLVARIO.Core.Services;
using SOLVARIO.Core.UI;
using SOLVARIO.Outputs.Job;
using SOLVARIO.Outputs.Remote.Confluence;
using SOLVARIO.Outputs.Remote.EasyDita;
using SOLVARIO.Outputs.Remote.HowTo;
using SOLVARIO.Outputs.Remote.SharePoint;
using SOLVARIO.Outputs.Remote.Wordpress;
using SOLVARIO.Outputs.Remote.Wordpress.Models;
using Se7enRedLines.UI.MVVM;
using SOLVARIO.UI.Data;
using SOLVARIO.Common.Data.Template;
using SOLVARIO.Core;
using Segment.Model;
using Task = System.Threading.Tasks.Task;
using OutputJob = SOLVARIO.Common.Job.OutputJob;

namespace BelreVia.Metro.WorkspaceManualUI
{
	public partial class WorkspaceManualPublishControlViewModel : UserControlViewModel
	{
		public WorkspaceManualPublishControlViewModel()
		{
			Accounts = new ObservableCollection<AccountViewModel>();
			Templates = new ObservableCollection<TemplateViewModel>();
		}

		#region Properties

		private ManualViewModel _manual;

		public ManualViewModel Manual
		{
			get { return _manual; }
			set
			{
				// Refreshes only when the value actually changed and not in the designer.
				if (Set(() => Manual, ref _manual, value) && !IsInDesignMode)
				{
					OnManualChanged();
				}
			}
		}

		private SharingOption _option;

		public SharingOption Option
		{
			get { return _option; }
			set
			{
				// Switching provider reloads accounts, templates and the saved image settings for
				// that provider.
				if (Set(() => Option, ref _option, value) && !IsInDesignMode)
				{
					OnShareChanged();
				}
			}
		}

		private ObservableCollection<AccountViewModel> _accounts;

		public ObservableCollection<AccountViewModel> Accounts
		{
			get { return _accounts; }
			protected set { Set(() => Accounts, ref _accounts, value); }
		}

		private ObservableCollection<TemplateViewModel> _templates;

		public ObservableCollection<TemplateViewModel> Templates
		{
			get { return _templates; }
			protected set { Set(() => Templates, ref _templates, value); }
		}

		private TemplateViewModel _exportTemplate;

		public TemplateViewModel ExportTemplate
		{
			get { return _exportTemplate; }
			set
			{
				// OnExportTemplateChanged runs even when Set reports no change, so the SharePoint
				// warning is always re-evaluated.
				Set(() => ExportTemplate, ref _exportTemplate, value);
				OnExportTemplateChanged();
			}
		}

		private bool _isEnabled;

		public bool IsEnabled
		{
			get { return _isEnabled; }
			set { Set(() => IsEnabled, ref _isEnabled, value); }
		}

		private ExportOptionsModel _exportOptions;

		public ExportOptionsModel ExportOptions
		{
			get { return _exportOptions; }
			set { Set(() => ExportOptions, ref _exportOptions, value); }
		}

		private bool _preparingToExport;

		public bool PreparingToExport
		{
			get { return _preparingToExport; }
			set { Set(() => PreparingToExport, ref _preparingToExport, value); }
		}

		private string _freeFeaturesCountLabel;

		public string FreeFeaturesCountLabel
		{
			get { return _freeFeaturesCountLabel; }
			set { Set(() => FreeFeaturesCountLabel, ref _freeFeaturesCountLabel, value); }
		}

		private LicenseState _licenseState;

		public LicenseState LicenseState
		{
			get { return _licenseState; }
			set
			{
				if (Set(() => LicenseState, ref _licenseState, value))
				{
					// IsTrialExpired derives from LicenseState, so bindings to it must be notified
					// as well.
					RaisePropertyChanged(() => IsTrialExpired);
				}
			}
		}

		public bool IsTrialExpired
		{
			get { return LicenseState == LicenseState.TrialExpired; }
		}

		#endregion

		// ---------------------------------------------

		#region Constants

		private const string ValueExportOptionsScale = "export.options.scale";

		private const string EventShareChanged = "share.changed";
		private const string EventPublishOptionsChanged = "publish.options.changed";
		private const string EventExportOptionsChanged = "export.options.changed";

		private const string CommandCheckCanBeShared = "check.canbeshared";
		private const string CommandGoToInfo = "goto.info";
		private const string CommandGoToOptions = "goto.options";
		private const string CommandAddAccount = "document.addaccount";

		private const string ValuePublishAllow = "publish.allow";

		#endregion

		// ---------------------------------------------

		#region Services

		private IMessenger _messenger;
		private IJobManager _jobManager;
		private ILicenseService _licenseService;

		#endregion

		// ---------------------------------------------

		#region Build Command

		protected override void Initialize()
		{
			base.Initialize();

			var ioc = PDRuntimeContext.Current.IoC;
			_messenger = ioc.Resolve<IMessenger>();
			_jobManager = ioc.Resolve<IJobManager>();
			_licenseService = ioc.Resolve<ILicenseService>();

			// Events

			this.AddEvent(EventShareChanged, this.OnShareChanged);
			this.AddEvent(EventPublishOptionsChanged, this.OnPublishOptionsChanged);

			// Commands

			this.AddCommand(CommandGoToInfo, GoToInfo);
			this.AddCommand(CommandGoToOptions, GoToOptions);
			this.AddCommand<SharingOption>(CommandAddAccount, DoAddAccount);
			// Wrapped in a lambda because CheckCanBePublish is protected and takes no arguments.
			this.AddCommand(CommandCheckCanBeShared, () => CheckCanBePublish());

			// Messaging

			_messenger.Subscribe<UIMsg.OnAccountAddedMessage>(this, msg => Dispatcher.Invoke(new Action(ReloadAccounts)));
			_messenger.Subscribe<UIMsg.OnAccountChangedMessage>(this, msg => Dispatcher.Invoke(new Action(ReloadAccounts)));
			_messenger.Subscribe<UIMsg.OnAccountRemovedMessage>(this, msg => Dispatcher.Invoke(new Action(ReloadAccounts)));
			_messenger.Subscribe<OnLicenseChangedMessage>(this, OnLicenseChanged);
			_messenger.Subscribe<OnFreeFeaturesInfoChangedMessage>(this, OnFreeFeaturesInfoChanged);

			// Initialize Sharing Service Options.
			InitializeConfluence();
			InitializeEasyDita();
			InitializeWordPress();
			InitializeHowTo();
			InitializeSharePoint();

			// Initialize common options.
			_option = SharingOption.SharePoint;
			this.AddEvent(EventExportOptionsChanged, this.OnExportOptionsChanged);
			OutputDocumentOptions options = new OutputDocumentOptions();
			// Seeds image settings from the OutputDocumentOptions defaults.
			ExportOptions = new ExportOptionsModel {ImageQuality = options.ImageQuality, ImageScale = options.ImageScale};
			OnExportOptionsChanged();

			RefreshLicenseInfo();
		}

		private void DoAddAccount(SharingOption option)
		{
			switch (option)
			{
				case SharingOption.Confluence:
					var confWnd = new ConfluenceAccountWindow();
					confWnd.ShowDialog();
					break;
				case SharingOption.EasyDITA:
					var ditaWnd = new EasyDitaAccountWindow();
					ditaWnd.ShowDialog();
					break;
				case SharingOption.HowTo:
					var howToWnd = new HowToAccountWindow();
					howToWnd.ShowDialog();
					break;
				case SharingOption.WordPress:
					var wordPressWnd = new WordpressAccountWindow();
					wordPressWnd.ShowDialog();
					break;
				case SharingOption.SharePoint:
					var sharePointWnd = new SharePointAccountWindow();
					sharePointWnd.ShowDialog();
					break;
			}
		}

		private void OnPublishOptionsChanged()
		{
			this.CheckCanBePublish();

			var template = ExportTemplate;
			if (template != null)
				RememberTemplateSelection(template.Name);
		}

		private void OnExportOptionsChanged()
		{
			if (ExportOptions == null)
				return;

			// Stored as a whole percentage. Example: a scale of 0.876 rounds to 0.88 and is stored
			// as 88.
			SetValue(ValueExportOptionsScale, (int)(Math.Round(ExportOptions.ImageScale, 2) * 100d));
		}

		private void GoToInfo()
		{
			_messenger.PublishInContext(new UINavigationMsg.GoToManualMessage(UINavManualTarget.Info));
		}

		private void GoToOptions()
		{
			_messenger.Publish(new UINavigationMsg.GoToWorkspaceMessage(UINavWorkspaceTarget.SettingsIntegrations));
		}

		/// <summary>
		/// The options are saved before the manual is loaded on a worker thread; the continuation
		/// runs on the UI synchronization context, so it may touch bound properties.
		/// </summary>
		protected void DoPublishJob(string title, OutputJob job)
		{
			PreparingToExport = true;
			SavePublishOptions();
			const string disposition = "desktop_app_publish_manual";
            ValteVikAnalytics.Track(disposition, new Segment.Model.Properties() { { "type", title } });
            Task
               .Factory
               .StartNew(() => PdFile.Open<SOLVARIO.Common.Data.DocumentManual>(Manual.OriginalFilePath))
               .ContinueWith(t =>
                  {
                     PreparingToExport = false;
                     if (t.IsFaulted)
                     {
                        PDMessageBox.Error("ValteVik", t.Exception.GetBaseException().Message);
                        return;
                     }
                     var dialog = new PublishJobDialog(title, job);
                     _jobManager.AddToQueue(job, t.Result);
                     // ShowDialog blocks until the dialog closes, so JobState is read after the
                     // upload has ended.
                     dialog.ShowDialog();

                     // A successful upload while the trial is expired uses one of the free
                     // publishes; HowTo never counts.
                     if (job.JobState == JobState.Uploaded && IsTrialExpired && Option != SharingOption.HowTo)
                     {
                        _licenseService.DecrementExportPublishCount();
                        CheckCanBePublish();
                     }
                  }, System.Threading.Tasks.TaskScheduler.FromCurrentSynchronizationContext());
            
			
		}

		private void SavePublishOptions()
		{
			var param = GetCurrentManualParams();
			Guid accountId = GetCurrentAccountId();
			var template = GetCurrentTemplate();
			// Keyed by the provider name, so each provider remembers its own account, template and
			// image settings per manual. Throws if no manual is set or no template exists.
			param.Publish[Option.ToString()] = new PublishParameters(accountId, template.Name, ExportOptions.ImageQuality, ExportOptions.ImageScale);
		}

		private Guid GetCurrentAccountId()
		{
			switch (Option)
			{
				case SharingOption.Confluence:
					// Guid.Empty stands for no account selected.
					return ConfluenceOptions.SelectedAccount == null ? Guid.Empty : ConfluenceOptions.SelectedAccount.Id;
				case SharingOption.EasyDITA:
					return EasyDitaOptions.SelectedAccount == null ? Guid.Empty : EasyDitaOptions.SelectedAccount.Id;
				case SharingOption.HowTo:
					return HowToOptions.SelectedAccount == null ? Guid.Empty : HowToOptions.SelectedAccount.Id;
				case SharingOption.WordPress:
					return WordPressOptions.SelectedAccount == null ? Guid.Empty : WordPressOptions.SelectedAccount.Id;
				case SharingOption.SharePoint:
					return SharePointOptions.SelectedAccount == null ? Guid.Empty : SharePointOptions.SelectedAccount.Id;
				default:
					throw new NotSupportedException("Unsupported option: " + Option);
			}
		}

		private ManualParameters GetCurrentManualParams()
		{
			if (Manual == null)
				return null;

			// Lazily creates the parameter entry for a manual path on first access.
			var allParams = CoreGlobal.AppData.Options.Editor.ManualParameters;
			if (!allParams.ContainsKey(Manual.OriginalFilePath))
				allParams[Manual.OriginalFilePath] = new ManualParameters();
			return allParams[Manual.OriginalFilePath];
		}

		private void OnShareChanged()
		{
			RefreshShareOptions();
		}

		/// <summary>
		/// Replaces the account choice with the first account of the new provider type, then
		/// restores that provider's saved image settings and template, falling back to highest
		/// quality at scale 1.
		/// </summary>
		internal void RefreshShareOptions()
		{
			switch (Option)
			{
				case SharingOption.EasyDITA:
					ReloadAccounts(typeof (EasyDitaAccount));
					EasyDitaOptions.SelectedAccount = Accounts.FirstOrDefault();
					// Recent folders are reset on every refresh.
					EasyDitaOptions.RecentFolders = new ObservableCollection<PublishFolderModel>();
					break;
				case SharingOption.Confluence:
					ReloadAccounts(typeof (ConfluenceAccount));
					ConfluenceOptions.SelectedAccount = Accounts.FirstOrDefault();
					break;
				case SharingOption.HowTo:
					ReloadAccounts(typeof (HowToAccount));
					HowToOptions.SelectedAccount = Accounts.FirstOrDefault();
					break;
				case SharingOption.WordPress:
					ReloadAccounts(typeof (WordPressAccount));
					WordPressOptions.SelectedAccount = Accounts.FirstOrDefault();
					break;
				case SharingOption.SharePoint:
					ReloadAccounts(typeof (SharePointAccount));
					SharePointOptions.SelectedAccount = Accounts.FirstOrDefault();
					break;
			}

			var quality = ImageQuality.Best;
			double scale = 1d;
			string templateName = null;
			var param = GetCurrentManualParams();
			if (param != null && param.Publish.ContainsKey(Option.ToString()))
			{
				var currentParams = param.Publish[Option.ToString()];
				quality = currentParams.ImageQuality;
				scale = currentParams.ImageScale;
				templateName = currentParams.TemplateName;
			}
			if (ExportOptions != null)
			{
				ExportOptions.ImageQuality = quality;
				ExportOptions.ImageScale = scale;
			}

			// Must run before CheckCanBePublish, which reads Templates.Count.
			RefreshTemplates(templateName);
			this.OnExportOptionsChanged();
			CheckCanBePublish();
		}

		protected void OnManualChanged()
		{
			RefreshShareOptions();
		}

		/// <summary>
		/// Unlike RefreshShareOptions, this keeps the current account selection and fills it only
		/// when empty.
		/// </summary>
		private void ReloadAccounts()
		{
			switch (Option)
			{
				case SharingOption.EasyDITA:
					ReloadAccounts(typeof (EasyDitaAccount));
					if (EasyDitaOptions.SelectedAccount == null)
						EasyDitaOptions.SelectedAccount = Accounts.FirstOrDefault();
					this.CheckCanBePublish();
					break;
				case SharingOption.Confluence:
					ReloadAccounts(typeof (ConfluenceAccount));
					if (ConfluenceOptions.SelectedAccount == null)
						ConfluenceOptions.SelectedAccount = Accounts.FirstOrDefault();
					this.CheckCanBePublish();
					break;
				case SharingOption.HowTo:
					ReloadAccounts(typeof (HowToAccount));
					if (HowToOptions.SelectedAccount == null)
						HowToOptions.SelectedAccount = Accounts.FirstOrDefault();
					this.CheckCanBePublish();
					break;
				case SharingOption.WordPress:
					ReloadAccounts(typeof (WordPressAccount));
					if (WordPressOptions.SelectedAccount == null)
						WordPressOptions.SelectedAccount = Accounts.FirstOrDefault();
					this.CheckCanBePublish();
					break;
				case SharingOption.SharePoint:
					ReloadAccounts(typeof (SharePointAccount));
					if (SharePointOptions.SelectedAccount == null)
						SharePointOptions.SelectedAccount = Accounts.FirstOrDefault();
					this.CheckCanBePublish();
					break;
			}
		}

		/// <summary>
		/// Matches on the exact runtime type, so account subclasses are excluded.
		/// </summary>
		private void ReloadAccounts(Type providerType)
		{
			Accounts.Clear();
			var filtered = CoreGlobal.Workspace.Accounts.Where(a => a.GetType() == providerType).ToList();
			foreach (var account in filtered)
				Accounts.Add(ModelMapper.ToViewModel(account));
		}

		/// <summary>
		/// Resolves the domain template for the current view-model selection; with no selection,
		/// the first candidate is used.
		/// </summary>
		private ITemplate GetCurrentTemplate()
		{
			IEnumerable<ITemplate> rawList;
			switch (Option)
			{
				case SharingOption.EasyDITA:
					rawList = CoreGlobal.Workspace.Templates.OfType<IDitaTemplate>();
					break;
				case SharingOption.Confluence:
					rawList = CoreGlobal.Workspace.Templates.OfType<IConfluenceTemplate>();
					break;
				case SharingOption.HowTo:
					rawList = CoreGlobal.Workspace.Templates.OfType<IWordPressTemplate>();
					break;
				case SharingOption.WordPress:
					rawList = CoreGlobal.Workspace.Templates.OfType<IWordPressTemplate>();
					break;
				case SharingOption.SharePoint:
					var original = CoreGlobal.Workspace.Templates.OfType<IManualTemplate>();
					rawList = original.OfType<IWordTemplate>().Cast<ITemplate>()
						.Concat(original.OfType<IPdfTemplate>())
						.Concat(original.OfType<IHtmlTemplate>());
					break;
				default:
					rawList = null;
					break;
			}

			if (rawList == null)
				return null;

			ITemplate current = null;
			var templateModel = ExportTemplate;
			if (templateModel != null)
				current = rawList.FirstOrDefault(t => t.Id == templateModel.Id);
			return current ?? rawList.FirstOrDefault();
		}

		private void RefreshTemplates(string lastTemplateName = null)
		{
			var available = GetAvailableTemplates();

			// The SharePoint list mixes Word, PDF and HTML templates, so each name gets a format
			// suffix. Example: "Basic" becomes "Basic - (PDF)".
			bool markAsWord = (Option == SharingOption.SharePoint);
			if (available != null)
			{
				if (markAsWord)
				{
					Templates = new ObservableCollection<TemplateViewModel>(
						available.Select(t =>
						{
							var vm = UITransformer.ToViewModel(t);
							string suffix = string.Empty;
							if (t is IWordTemplate)
							{
								suffix = "Word";
							}
							else if (t is IPdfTemplate)
							{
								suffix = "PDF";
							}
							else if (t is IHtmlTemplate)
							{
								suffix = "Html";
							}
							if (!string.IsNullOrEmpty(suffix))
							{
								vm.Name += string.Format(" - ({0})", suffix);
							}
							return vm;
						}));
				}
				else
				{
					Templates = new ObservableCollection<TemplateViewModel>(available.Select(t => UITransformer.ToViewModel(t)));
				}
				// Saved names carry no suffix, so they are matched against the domain templates and
				// then resolved by id.
				var lastRaw = available.FirstOrDefault(t => t.Name == lastTemplateName);
				TemplateViewModel lastTemplate = Templates.FirstOrDefault(q => lastRaw != null && q.Id == lastRaw.Id) ?? Templates.FirstOrDefault();
				if (lastTemplate != null)
					RememberTemplateSelection(lastTemplate.Name);
				ExportTemplate = lastTemplate;
				if (Templates.Count == 0)
				{
					ChangeCommandState(CommandPublishEasyDita, false, true);
					ChangeCommandState(CommandPublishWordPress, false, true);
					ChangeCommandState(CommandPublishHowTo, false, true);
					ChangeCommandState(CommandPublishSharePoint, false, true);
				}
				else
				{
					ChangeCommandState(CommandPublishEasyDita, true, true);
					ChangeCommandState(CommandPublishWordPress, true, true);
					ChangeCommandState(CommandPublishHowTo, true, true);
					ChangeCommandState(CommandPublishSharePoint, true, true);
				}
			}
			else
			{
				// Templates becomes null here, and CheckCanBePublish would then throw on
				// Templates.Count.
				Templates = null;
				ExportTemplate = null;
			}
		}

		private IEnumerable<ITemplate> GetAvailableTemplates()
		{
			switch (Option)
			{
				case SharingOption.EasyDITA:
						return CoreGlobal.Workspace.Templates.OfType<DitaManualTemplate>();
				case SharingOption.Confluence:
						return CoreGlobal.Workspace.Templates.OfType<ConfluenceManualTemplate>();
				case SharingOption.HowTo:
						return CoreGlobal.Workspace.Templates.OfType<WordPressManualTemplate>();
				case SharingOption.WordPress:
						return CoreGlobal.Workspace.Templates.OfType<WordPressManualTemplate>();
				case SharingOption.SharePoint:
						var original = CoreGlobal.Workspace.Templates.OfType<IManualTemplate>();
						return original.OfType<IWordTemplate>().Cast<ITemplate>()
														   .Concat(original.OfType<IPdfTemplate>())
														   .Concat(original.OfType<IHtmlTemplate>());
			}
			return null;
		}
		
		private void RememberTemplateSelection(string lastTemplateName)
		{
			switch (Option)
			{
				case SharingOption.EasyDITA:
					break;
				case SharingOption.Confluence:
					break;
				case SharingOption.WordPress:
					break;
				case SharingOption.SharePoint:
					break;
				case SharingOption.HowTo:
					break;
			}
		}

		/// <summary>
		/// Updates the label and publish command state for the current provider. A provider's
		/// publish command requires its account and target to be set and, except for HowTo, license
		/// permission.
		/// </summary>
		protected void CheckCanBePublish()
		{
			// Enabled when accounts exist, or when no templates exist.
			IsEnabled = (Accounts.Count != 0) || (Templates.Count == 0);
			FreeFeaturesCountLabel = LicenseUIHelper.GetFreeFeaturesCountLabelText(_licenseService, withUnlimitedHint: true);
			switch (Option)
			{
				case SharingOption.EasyDITA:
					var easyDitaOptions = EasyDitaOptions;
					bool result = ((easyDitaOptions.SelectedResource != null) && (easyDitaOptions.SelectedAccount != null))
					&& (easyDitaOptions.AutogenerateAssetsFolder || (easyDitaOptions.AssetsFolder != null));
					result = result && _licenseService.CanExportPublish;

					ChangeCommandState(CommandPublishEasyDita, result, true);
					SetValue(ValuePublishAllow, _licenseService.CanExportPublish);
					break;
				case SharingOption.Confluence:
					var confluenceOptions = ConfluenceOptions;
					bool resultConf = ((confluenceOptions.SelectedAccount != null) && (confluenceOptions.SelectedPage != null));
					resultConf = resultConf && _licenseService.CanExportPublish;

					ChangeCommandState(CommandPublishConfluence, resultConf, true);
					SetValue(ValuePublishAllow, _licenseService.CanExportPublish);
					break;
				case SharingOption.HowTo:
					var howToOptions = HowToOptions;
					bool resultHowTo = ((howToOptions.SelectedAccount != null) && (howToOptions.SelectedPost != null));
					ChangeCommandState(CommandPublishHowTo, resultHowTo, true);

					// HowTo is always allowed, regardless of the license.
					SetValue(ValuePublishAllow, true);
					break;
				case SharingOption.WordPress:
					var wordPressOptions = WordPressOptions;
					bool resultWP = ((wordPressOptions.SelectedAccount != null) && (wordPressOptions.SelectedPost != null));
					resultWP = resultWP && _licenseService.CanExportPublish;

					ChangeCommandState(CommandPublishWordPress, resultWP, true);
					SetValue(ValuePublishAllow, _licenseService.CanExportPublish);
					break;
				case SharingOption.SharePoint:
					var sharePointOptions = SharePointOptions;
					// SharePoint also requires both an account and a template in the lists, and a
					// destination with a file name.
					bool resultSharePoint = (Accounts.Count > 0) && (Templates.Count > 0);
					if ((sharePointOptions.SelectedDest == null) || (string.IsNullOrEmpty(sharePointOptions.FileName)))
						resultSharePoint = false;
					resultSharePoint = resultSharePoint && _licenseService.CanExportPublish;

					ChangeCommandState(CommandPublishSharePoint, resultSharePoint, true);
					SetValue(ValuePublishAllow, _licenseService.CanExportPublish);
					break;
			}
		}

		private void OnExportTemplateChanged()
		{
			// HTML output uploads as an .aspx page, so the user is warned to enable scripting.
			if ((Option == SharingOption.SharePoint) && ExportTemplate != null
				&& (CoreGlobal.Workspace.Templates.FirstOrDefault(t => t.Id == ExportTemplate.Id) is IHtmlTemplate))
			{
				SharePointWarning = "Note: Turn scripting capabilities on in SharePoint";
			}
			else
			{
				SharePointWarning = null;
			}
		}

		private void OnLicenseChanged(OnLicenseChangedMessage e)
		{
			// License messages may arrive off the UI thread; LicenseState raises bound
			// notifications.
			Dispatcher.Invoke(new Action(RefreshLicenseInfo));
		}

		private void OnFreeFeaturesInfoChanged(OnFreeFeaturesInfoChangedMessage e)
		{
			FreeFeaturesCountLabel = LicenseUIHelper.GetFreeFeaturesCountLabelText(_licenseService, withUnlimitedHint: true);
		}

		private void RefreshLicenseInfo()
		{
			LicenseState = _licenseService.State;
		}

		#endregion

		#region Design

		/// <summary>
		/// Sample data for the designer only; Option is set last because design mode skips its
		/// change handler.
		/// </summary>
		protected override void InitializeDesignTime()
		{
			_manual = new ManualViewModel("New Manual", "Default Description", "Anonimous", DateTime.Now, string.Empty);
			Accounts = new ObservableCollection<AccountViewModel>
				{
					new AccountViewModel(Guid.NewGuid(), "EasyDITA", "dummy1@mail.example"){Info = "team1.easydita.example"},
					new AccountViewModel(Guid.NewGuid(), "EasyDITA", "dummy2@mail.example"){Info = "team2.easydita.example"},
					new AccountViewModel(Guid.NewGuid(), "EasyDITA", "dummy3@mail.example"){Info = "team3.easydita.example"}
				};
			Templates = new ObservableCollection<TemplateViewModel>
				{
					new TemplateViewModel(Guid.NewGuid(), "Basic", @"C:\Users\Jordan\Pictures\preview.png"),
					new TemplateViewModel(Guid.NewGuid(), "Modern", @"C:\Users\Jordan\Pictures\preview.png")
				};
			ExportTemplate = Templates[0];

			ExportOptions = new ExportOptionsModel { ImageQuality = ImageQuality.High, ImageScale = 0.9 };
			FreeFeaturesCountLabel = "You have only 3 articles to publish left";
			SetValue(ValueExportOptionsScale, 90);
			
			Option = SharingOption.WordPress;
			IsEnabled = true;
		}

		#endregion
	}
}
