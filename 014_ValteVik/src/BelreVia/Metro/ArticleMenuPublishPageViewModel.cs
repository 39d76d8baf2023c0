/*
 * Drives a page that publishes an article to one of five remote targets (Confluence, easyDITA,
 * HowTo, WordPress or SharePoint), with Option choosing which one is live. Changing Option runs
 * RefreshShareOptions. That reloads accounts of the target's type, restores the quality, scale and
 * template name saved for it, rebuilds the template list and re-evaluates the publish command
 * through CheckCanBePublish. Each target has an options object, a browse command whose picker
 * callback stores the choice and rechecks, and a publish command that builds a job. Every publish
 * path ends in DoPublishJob, which saves settings, converts the document in a task and queues the
 * job on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Policy;
using System.Threading.Tasks;
using System.Windows;
using GalaSoft.MvvmLight.Messaging;
using SOLVARIO.Common;
using static SOLVARIO.Common.AppMessages;
using SOLVARIO.Common.Data;
using SOLVARIO.Common.Data.Template;
using SOLVARIO.Common.Job;
using SOLVARIO.Core.Services;
using SOLVARIO.Core.UI;
using BelreVia.Metro.Dialogs.Confluence;
using BelreVia.Metro.Dialogs.EasyDita;
using BelreVia.Metro.Dialogs.HowTo;
using BelreVia.Metro.Dialogs.Publish;
using BelreVia.Metro.Dialogs.SharePoint;
using BelreVia.Metro.Dialogs.WordPress;
using BelreVia.Metro.Models;
using static BelreVia.Metro.Models.FileMenuPublishing;
using SOLVARIO.Outputs;
using SOLVARIO.Outputs.Job;
using SOLVARIO.Outputs.Remote.Confluence;
using SOLVARIO.Outputs.Remote.EasyDita;
using SOLVARIO.Outputs.Remote.HowTo;
using SOLVARIO.Outputs.Remote.SharePoint;
using SOLVARIO.Outputs.Remote.Wordpress;
using SOLVARIO.Outputs.Remote.Wordpress.Models;
using SOLVARIO.UI.Data;
using Segment.Model;
using Se7enRedLines;
using Se7enRedLines.UI.MVVM;
using Path = System.IO.Path;
using OutputJob = SOLVARIO.Common.Job.OutputJob;


namespace BelreVia.Metro
{
    /// <summary>
    /// One instance holds options for all five targets at once; only the target named by Option has
    /// its accounts loaded into Accounts and its publish command re-evaluated, so switching targets
    /// keeps each options object but replaces the shared Accounts and Templates contents.
    /// </summary>
    public class ArticleMenuPublishPageViewModel : PageViewModel
    {
        /// <summary>
        /// Bound by the Confluence panel; Set raises the change notification under this exact name,
        /// so renaming the property means changing the string too.
        /// </summary>
        public Confluence ConfluenceOptions
        {
            get { return this._confluenceOptions; }
            set { this.Set<Confluence>("ConfluenceOptions", ref _confluenceOptions, value); }
        }

        private Confluence _confluenceOptions;
        /// <summary>
        /// Keys under which the browse and publish commands are registered; CheckCanBePublish
        /// toggles the publish one through the same key.
        /// </summary>
        private const string CommandConflueceBrowse = "confluence.browse";
        private const string CommandPublishConfluence = "publish.confluence";

        /// <summary>
        /// Resolved in InitializeConfluence and handed to every ConfluenceJob; it stays null until
        /// that runs.
        /// </summary>
        private IConfluenceProviderFactory _confluenceProviderFactory;

        /// <summary>
        /// Called from Initialize before Option is first set. Replacing ConfluenceOptions with a
        /// fresh object drops any earlier page and account selection.
        /// </summary>
        protected void InitializeConfluence()
        {
            _confluenceProviderFactory = PDRuntimeContext.Current.IoC.Resolve<IConfluenceProviderFactory>();
            this.AddCommand(CommandConflueceBrowse, DoConfluenceBrowse);
            AddCommand(CommandPublishConfluence, DoPublishConfluence);
            ConfluenceOptions = new Confluence();
        }

        /// <summary>
        /// Builds a Confluence job from the selected account, the current template and the chosen
        /// page, then hands it to DoPublishJob. Any exception while building it, for example no
        /// workspace account matching the selected Id, ends in a generic error box and no job is
        /// queued.
        /// </summary>
        protected void DoPublishConfluence()
        {
            try
            {
                var opt = ConfluenceOptions;
                // SelectedAccount is an AccountViewModel; the job needs the workspace account
                // object, so it is looked up by Id. First throws when nothing matches, and the
                // cast throws if the match is another account type.
                var account = (ConfluenceAccount)CoreGlobal.Workspace.Accounts.First(a => a.Id == opt.SelectedAccount.Id);
                // Image scale is rounded to two decimals before it reaches the job, e.g. 0.876
                // becomes 0.88.
                var outputOptions = new OutputDocumentOptions
                {
                    ImageQuality = ExportOptions.ImageQuality,
                    ImageScale = Math.Round(ExportOptions.ImageScale, 2)
                };

                // When Option is Confluence, GetCurrentTemplate draws only from
                // IConfluenceTemplate instances; with no template at all it returns null, which
                // the cast passes through. The watermark flag follows IsTrialExpired.
                var jobProperties =
                    new ConfluenceJobProperties(account, (IConfluenceTemplate) GetCurrentTemplate(), opt.SelectedPage)
                    {
                        OutputOptions = outputOptions,
                        HasWatermark = IsTrialExpired  // PD2X-1398 
                    };

                var confluenceJob =
                    new ConfluenceJob(_confluenceProviderFactory, jobProperties);

                DoPublishJob("Publish Guide to Confluence", confluenceJob);
            }
            catch (Exception ex)
            {

                PDMessageBox.Error("Error", "Unknown error occurred.");
            }
        }

        /// <summary>
        /// Opens the modal Confluence picker for the selected account, preselecting the current
        /// page. The predicate admits only pages, and the callback casts with as, so any other item
        /// would arrive as null.
        /// </summary>
        private void DoConfluenceBrowse()
        {
            var opt = ConfluenceOptions;

            // Looked up by the selected account's Id; the as-cast gives null rather than throwing
            // if the match is not a ConfluenceAccount.
            var account = CoreGlobal.Workspace.Accounts.First(a => a.Id == opt.SelectedAccount.Id);
            var dialog = new ConfluenceBrowseDialog();
            dialog.ShowDialog(new ConfluenceBrowseDialogContext(account as ConfluenceAccount, CheckPageSelection, 
                item => OnConfluencePageSelected(item as ConfluencePage))
            {
                Title = "Please select page for uploader",
                Selected = opt.SelectedPage,
                
            });
        }

        /// <summary>
        /// Selection filter for the picker: spaces and other items are refused, pages accepted.
        /// </summary>
        bool CheckPageSelection(ConfluenceItem selected)
        {
            return selected is ConfluencePage;
        }
        /// <summary>
        /// Stores the chosen page and rechecks, since a page is one of the two conditions for
        /// enabling the Confluence publish command; always reports success.
        /// </summary>
        bool OnConfluencePageSelected(ConfluencePage page)
        {
            ConfluenceOptions.SelectedPage = page;
            CheckCanBePublish();
            return true;
        }
        /// <summary>
        /// Design-time sample data; calls are compiled away outside DEBUG builds. Accounts[0]
        /// throws if Accounts is empty.
        /// </summary>
        [Conditional("DEBUG")]
        void InitializeConfluenceDesignTime()
        {
            ConfluenceOptions = new Confluence
            {
                SelectedPage = new ConfluencePage("Resource name", new ConfluenceSpace("", "Space 1", new Uri("http://example.com"))),
                SelectedAccount = Accounts[0],
                
            };
        }

        /// <summary>
        /// Options for the easyDITA target: account, target resource, assets folder and whether
        /// that folder is generated automatically.
        /// </summary>
        public EasyDita EasyDitaOptions
        {
            get { return _easyDitaOptions; }
            set { this.Set<EasyDita>("EasyDitaOptions", ref _easyDitaOptions, value); }
        }

        private EasyDita _easyDitaOptions;
        private const string CommandEasyDitaFolderBrowse = "easydita.folder.browse";
        private const string CommandEasyDitaFolderAssetsBrowse = "easydita.folderassets.browse";
        private const string CommandPublishEasyDita = "publish.easydita";

        /// <summary>
        /// Unlike the other targets, the new options object is written to the backing field, so no
        /// EasyDitaOptions change notification is raised here.
        /// </summary>
        protected void InitializeEasyDita()
        {
            this.AddCommand(CommandEasyDitaFolderBrowse, DoEasyDitaFolderBrowse);
            this.AddCommand(CommandEasyDitaFolderAssetsBrowse, DoEasyDitaFolderAssetsBrowse);
            AddCommand(CommandPublishEasyDita, DoPublishEasyDita);

            _easyDitaOptions = new EasyDita();
        }
        /// <summary>
        /// The repository check runs before the try block, so a mismatch shows its own error and
        /// returns without building a job. Other failures inside the try end in the generic error
        /// box.
        /// </summary>
        private void DoPublishEasyDita()
        {
            var opt = EasyDitaOptions;
            if (!CheckEasyDitaRepositoryForAssetsAndFile(opt.SelectedResource, opt.AssetsFolder))
            {
                return;
            }
            try
            {
                var account = (EasyDitaAccount)CoreGlobal.Workspace.Accounts.First(a => a.Id == opt.SelectedAccount.Id);
                var outputOptions = new OutputDocumentOptions
                {
                    ImageQuality = ExportOptions.ImageQuality,
                    ImageScale = Math.Round(ExportOptions.ImageScale, 2)
                };

                var jobProperties = new EasyDitaJobProperties(account, (IDitaTemplate)GetCurrentTemplate(), opt.SelectedResource)
                {
                    OutputOptions = outputOptions,
                    HasWatermark = IsTrialExpired  // PD2X-1398
                };

                // With autogeneration on, AssetsContainer keeps whatever EasyDitaJobProperties
                // sets it to; otherwise the chosen folder is passed, which CheckCanBePublish
                // requires to be set before it enables this command.
                if (!opt.AutogenerateAssetsFolder)
                {
                    jobProperties.AssetsContainer = opt.AssetsFolder;
                }

                var easyDitaJob = new EasyDitaJob(jobProperties);
                DoPublishJob("Publish Guide to easyDITA", easyDitaJob);
            }
            catch (Exception ex)
            {

                PDMessageBox.Error("Error", "Unknown error occurred.");
            }
        }

        /// <summary>
        /// Returns true unless both items are given and their root repositories differ by Id.
        /// Example: a file under repository A with an assets folder under repository B shows an
        /// error and returns false; with either argument null the method returns true.
        /// </summary>
        bool CheckEasyDitaRepositoryForAssetsAndFile(RepositoryResource selectedFile, RepositoryContainer assetsFolder)
        {
            // PD-2711 so do not need check 
            if (EasyDitaOptions.AutogenerateAssetsFolder)
                return true;

            if (assetsFolder!=null
            && selectedFile != null
            && (assetsFolder.GetRoot() as Repository).Id != (selectedFile.GetRoot() as Repository).Id)
            {
                PDMessageBox.Error("ValteVik", "File folder and Assets folder should be in the same repository.");

                // PD-2711 must return false when error occur since caller fill fail silently
                return false;
            }

            return true;
        }

        /// <summary>
        /// Picker for the target file: OnlyFolder is false so files are shown, and the predicate
        /// accepts only RepositoryResource items.
        /// </summary>
        private void DoEasyDitaFolderBrowse()
        {
            var opt = EasyDitaOptions;

            // First throws if the selected account is no longer in the workspace; the cast then
            // requires an EasyDitaAccount.
            var account = CoreGlobal.Workspace.Accounts.First(a => a.Id == opt.SelectedAccount.Id);
            var dialog = new EasyDitaBrowseDialog();
            dialog.ShowDialog(new EasyDitaBrowseDialogContext((EasyDitaAccount)account, CheckResourceSelection,
                item => OnResourceSelected(item as RepositoryResource))
            {
                Title = "Please choose dita file for uploader",
                OnlyFolder = false,
                Selected = opt.SelectedResource
            });
        }

        /// <summary>
        /// Overloaded below with a SharePoint version taking a file name; the picker's delegate
        /// type decides which one binds.
        /// </summary>
        bool CheckResourceSelection(RepositoryItem item)
        {
            return item is RepositoryResource;
        }

        /// <summary>
        /// Filter for the assets-folder picker: only containers qualify.
        /// </summary>
        bool CheckContainerSelection(RepositoryItem item)
        {
            return item is RepositoryContainer;
        }

        /// <summary>
        /// Refuses a file whose repository differs from the already chosen assets folder, returning
        /// false and keeping the previous selection; otherwise stores it and rechecks the publish
        /// command.
        /// </summary>
        bool OnResourceSelected(RepositoryResource resource)
        {
            var opt= EasyDitaOptions;
            if (!CheckEasyDitaRepositoryForAssetsAndFile(resource, opt.AssetsFolder))
            {
                return false;
            }
            opt.SelectedResource = resource;
            CheckCanBePublish();
            return true;
        }

        /// <summary>
        /// Same picker as the file browse but limited to folders, preselecting the current assets
        /// folder.
        /// </summary>
        private void DoEasyDitaFolderAssetsBrowse()
        {
            var opt = EasyDitaOptions;

            var account = CoreGlobal.Workspace.Accounts.First(a => a.Id == opt.SelectedAccount.Id);
            var dialog = new EasyDitaBrowseDialog();
            dialog.ShowDialog(new EasyDitaBrowseDialogContext((EasyDitaAccount)account, CheckContainerSelection,
                item => OnFolderAssetsSelected(item as RepositoryContainer))
            {
                Title = "Please choose assets folder",
                OnlyFolder = true,
                Selected = opt.AssetsFolder
            });

        }

        /// <summary>
        /// Counterpart of OnResourceSelected for the assets folder: the repository check applies
        /// only once a file is chosen, so a folder picked first is stored without it.
        /// </summary>
        bool OnFolderAssetsSelected(RepositoryContainer item)
        {
            var opt = EasyDitaOptions;
            if (opt.SelectedResource != null && !CheckEasyDitaRepositoryForAssetsAndFile(opt.SelectedResource, item))
            {
                return false;
            }
            opt.AssetsFolder = item;
            CheckCanBePublish();
            return true;
        }

        /// <summary>
        /// Fills the easyDITA panel with an account and two recent folders for the designer;
        /// compiled only in DEBUG builds.
        /// </summary>
        [Conditional("DEBUG")]
        protected void InitializeEasyDitaDesignTime()
        {
            EasyDitaOptions = new EasyDita
            {
                SelectedAccount = Accounts[0],
                RecentFolders = new ObservableCollection<PublishFolderModel>
                {
                    new PublishFolderModel{Name = "Folder", Path = "Path"},
                    new PublishFolderModel{Name = "Folder1", Path = "Path1"}
                }
            };
        }

        /// <summary>
        /// Options for the HowTo target, which publishes through the WordPress job types.
        /// </summary>
        public HowTo HowToOptions
        {
            get { return _howtoOptions; }
            set { this.Set<HowTo>("HowToOptions", ref _howtoOptions, value); }
        }

        private HowTo _howtoOptions;
        private const string CommandHowToBrowse = "howto.browse";
        private const string CommandPublishHowTo = "publish.howto";

        /// <summary>
        /// Resolved in InitializeHowTo; DoPublishHowTo casts it to IWordPressProviderFactory when
        /// building the job.
        /// </summary>
        private IHowToProviderFactory _howToProviderFactory;

        /// <summary>
        /// Registers the HowTo commands and starts from an empty options object, dropping any
        /// previous account or post choice.
        /// </summary>
        protected void InitializeHowTo()
        {
            _howToProviderFactory = PDRuntimeContext.Current.IoC.Resolve<IHowToProviderFactory>();
            this.AddCommand(CommandHowToBrowse, DoHowToBrowse);
            AddCommand(CommandPublishHowTo, DoPublishHowTo);
            HowToOptions = new HowTo();
        }

        /// <summary>
        /// Publishes to HowTo by reusing the WordPress job. The watermark is never applied here,
        /// and DoPublishJob likewise skips the free-count decrement for HowTo. An invalid cast or a
        /// missing account ends in the generic error box.
        /// </summary>
        protected void DoPublishHowTo()
        {
            try
            {
                var opt = HowToOptions;
                var account = (HowToAccount)CoreGlobal.Workspace.Accounts.First(a => a.Id == opt.SelectedAccount.Id);
                var outputOptions = new OutputDocumentOptions
                {
                    ImageQuality = ExportOptions.ImageQuality,
                    ImageScale = Math.Round(ExportOptions.ImageScale, 2)
                };

                // The WordPress job properties take a WordPress account, hence the
                // ToWordpressAccount conversion; the selected post is the publish target.
                var jobProperties = new WordPressJobProperties(account.ToWordpressAccount(), (IWordPressTemplate)GetCurrentTemplate(), opt.SelectedPost)
                {
                    OutputOptions = outputOptions,
                    HasWatermark = false
                };
                var wordpressJob = new WordPressJob((IWordPressProviderFactory)_howToProviderFactory, jobProperties);

                DoPublishJob("Publish Guide to Professional-How-To", wordpressJob);
            }
            catch (Exception ex)
            {
                PDMessageBox.Error("Error", "Unknown error occurred.");
            }
        }

        /// <summary>
        /// Opens the post picker for the selected HowTo account, preselecting the current post; the
        /// account lookup throws if the Id is gone or the type differs.
        /// </summary>
        private void DoHowToBrowse()
        {
            var import = HowToOptions;
            var account = (HowToAccount) CoreGlobal.Workspace.Accounts.First(a => a.Id == import.SelectedAccount.Id);
            var dialog = new HowToBrowseDialog();
            dialog.ShowDialog(new HowToBrowseDialogContext(account,
                CheckHowToBlogPostSelection, OnHowToBlogPostSelected)
            {
                Title = "Please choose a blog post",
                Selected = import.SelectedPost
            });
        }

        /// <summary>
        /// Every post is selectable.
        /// </summary>
        bool CheckHowToBlogPostSelection(Post post)
        {
            return true;
        }

        /// <summary>
        /// Stores the post and rechecks; the HowTo command needs only an account and a post,
        /// without the license check the other targets apply.
        /// </summary>
        protected bool OnHowToBlogPostSelected(Post blogPost)
        {
            HowToOptions.SelectedPost = blogPost;
            CheckCanBePublish();
            return true;
        }

        /// <summary>
        /// Design-time sample account and post for the HowTo panel; compiled only in DEBUG builds.
        /// </summary>
        [Conditional("DEBUG")]
        private void InitializeHowToDesignTime()
        {
            HowToOptions = new HowTo
            {
                SelectedAccount = Accounts[0],
                SelectedPost = new Post{Name = "Blog Post Name", Link = "http://wordpress.org.blogname/postname"}
            };
        }

        /// <summary>
        /// SharePoint target options: destination folder, file name and the full path built from
        /// them.
        /// </summary>
        public SharePoint SharePointOptions
        {
            get { return this._sharePointOptions; }
            set { this.Set<SharePoint>("SharePointOptions", ref _sharePointOptions, value); }
        }
        /// <summary>
        /// Static, so shared by every instance: InitializeSharePoint copies destination, path and
        /// file name from the last instance's options and then stores its own, so a new page starts
        /// where the previous one left off. It holds the live object, so later picks are carried
        /// too; the account is not.
        /// </summary>
        private static SharePoint _prevSharePointOptions;
        private SharePoint _sharePointOptions;

        /// <summary>
        /// Shown under the template list; OnExportTemplateChanged fills it only for an HTML
        /// template under the SharePoint option.
        /// </summary>
        public string SharePointWarning
        {
            get { return this._sharePointWarning; }
            set { this.Set<string>("SharePointWarning", ref _sharePointWarning, value); }
        }

        private string _sharePointWarning;

        /// <summary>
        /// Public instance fields rather than constants; they are read when the commands are
        /// registered and each time their state is toggled.
        /// </summary>
        public string CommandPublishSharePoint = "publish.sharepoint";
        public string CommandSharePointBrowse = "sharepoint.browse";

        /// <summary>
        /// Restores the previous instance's destination, then registers commands and hooks property
        /// changes so that SelectedPath's extension follows the chosen template type.
        /// </summary>
        protected void InitializeSharePoint()
        {
            this._sharePointOptions = new SharePoint();
            if (_prevSharePointOptions != null)
            {
                _sharePointOptions.SelectedDest = _prevSharePointOptions.SelectedDest;
                _sharePointOptions.SelectedPath = _prevSharePointOptions.SelectedPath;
                _sharePointOptions.FileName = _prevSharePointOptions.FileName;
            }
            _prevSharePointOptions = _sharePointOptions;
            AddCommand(CommandPublishSharePoint, DoPublishSharePoint);
            AddCommand(CommandSharePointBrowse, DoSharePointBrowse);
            // Runs after ExportTemplate changes; when a path is already chosen its extension is
            // swapped, e.g. \\Site\Docs\Guide.docx becomes \\Site\Docs\Guide.pdf for a PDF
            // template and Guide.aspx for an HTML one, while Word and any other template give
            // docx. OnResourceSelected uses the same mapping; keep the two in step.
            this.PropertyChanged += (sender, args) =>
                                    {
                                        if (args.PropertyName == "ExportTemplate")
                                        {
                                            //change extension
                                            if (!string.IsNullOrEmpty(SharePointOptions.SelectedPath))
                                            {
                                                var currentTemplate = GetCurrentTemplate();
                                                var extension = "docx";
                                                if (currentTemplate is IPdfTemplate)
                                                {
                                                    extension = "pdf";
                                                }
                                                else if (currentTemplate is IHtmlTemplate)
                                                {
                                                    extension = "aspx";
                                                }

                                                SharePointOptions.SelectedPath = Path.ChangeExtension(SharePointOptions.SelectedPath,
                                                                                                      extension);
                                            }
                                        }
                                    };
        }

        /// <summary>
        /// Builds the upload config from the chosen path, destination and file name; the account
        /// comes through GetCurrentAccountId. CheckCanBePublish enables this command only with a
        /// non-empty account list, a destination and a file name. ImageScale is passed as is,
        /// without two-decimal rounding.
        /// </summary>
        private void DoPublishSharePoint()
        {
            var opt = SharePointOptions;
            var account = CoreGlobal.Workspace.Accounts.First(a => a.Id == GetCurrentAccountId()) as SharePointAccount;
            var template = GetCurrentTemplate();
            var config = new SharePointUploadJobConfig(opt.SelectedPath, account, template, opt.SelectedDest, opt.FileName);
                config.OutputOptions.ImageQuality = ExportOptions.ImageQuality;
                config.OutputOptions.ImageScale = ExportOptions.ImageScale;
                config.HasWatermark = IsTrialExpired; //PD2X-1398
                var job = new SharePointUploadJob(config);
                DoPublishJob("Publish Test Case to SharePoint", job);
        }


        /// <summary>
        /// Opens the folder picker with an editable file name, defaulting to the escaped document
        /// title when none was chosen yet; the callback receives both the picked item and the name
        /// as edited.
        /// </summary>
        private void DoSharePointBrowse()
        {
            var opt = SharePointOptions;
            var fileName = opt.FileName;
            if (string.IsNullOrEmpty(fileName))
            {
                fileName = Document.Title.EscapePathForSharePoint();
            }
            var account = CoreGlobal.Workspace.Accounts.First(a => a.Id == opt.SelectedAccount.Id);
            var dialog = new SharePointBrowseDialog();
            dialog.ShowDialog(new SharePointBrowseDialogContext((SharePointAccount) account, CheckResourceSelection,
                                                                (item, fileNameNew) =>
                                                                OnResourceSelected(item as SharePointContainer, fileNameNew))
                              {
                                  Title = "Please choose folder:",
                                  OnlyFolder = false,
                                  FileName = fileName,
                                  Selected = opt.SelectedDest
                              });
        }

        /// <summary>
        /// Allows confirming only when a container is picked and the name, after escaping, is not
        /// blank; a name that escapes to nothing is refused.
        /// </summary>
        bool CheckResourceSelection(SharePointItem item, string fileName)
        {
            var safename = fileName.EscapePathForSharePoint();
            return item is SharePointContainer && !string.IsNullOrWhiteSpace(safename);
        }

        /// <summary>
        /// Stores destination and escaped name, then joins the container path and the name with a
        /// backslash, adding an extension only if the name has none. Example: container path
        /// \\Site\Docs, name Guide and a PDF template give \\Site\Docs\Guide.pdf; a name Guide.docx
        /// stays as typed whatever the template. FileName keeps the name without the added
        /// extension.
        /// </summary>
        bool OnResourceSelected(SharePointContainer resource, string fileName)
        {
            var opt = SharePointOptions;

            // The filter escaped only its own copy, so the name is escaped again before it is
            // checked and stored.
            fileName = fileName.EscapePathForSharePoint();
            if (resource == null || string.IsNullOrWhiteSpace(fileName))
            {
                return false;
            }
            var template = GetCurrentTemplate();
            
            opt.SelectedDest = resource;
            opt.FileName = fileName;
            var fullFileName = fileName;
            if (!Path.HasExtension(fileName))
            {
                var extension = "docx";
                if (template is IPdfTemplate)
                {
                    extension = "pdf";
                }
                else if (template is IHtmlTemplate)
                {
                    extension = "aspx";
                }

                fullFileName = Path.ChangeExtension(fileName,  extension);
            }
            opt.SelectedPath = string.Format("{0}\\{1}", resource.Path, fullFileName);
            CheckCanBePublish();
            return true;
        }

        /// <summary>
        /// Design-time SharePoint destination and path; compiled only in DEBUG builds.
        /// </summary>
        [Conditional("DEBUG")]
        protected void InitalizeSharePointDesignTime()
        {
            var owner = new SharePointContainer("Root", null);
            this.SharePointOptions = new SharePoint
                                         {
                                             FileName = "temp_file.docx",
                                             SelectedDest = new SharePointContainer("Folder1", owner),
                                             SelectedPath = @"\\some\path\to\New Document"
                                         };
        }

        /// <summary>
        /// ExportOptions and Accounts are created up front because Initialize, RefreshShareOptions
        /// and CheckCanBePublish dereference them.
        /// </summary>
        public ArticleMenuPublishPageViewModel()
        {
            ExportOptions = new ExportOptionsModel();
            Accounts = new ObservableCollection<AccountViewModel>();
        }

        /// <summary>
        /// The article being published; set from navigation data and read by SavePublishOptions,
        /// RefreshShareOptions and DoPublishJob.
        /// </summary>
        public ArticleViewModel Document
        {
            get { return this._document; }
            set { this.Set<ArticleViewModel>("Document", ref _document, value); }
        }
        /// <summary>
        /// The setter refreshes only when Set reports a real change and not in design mode, so
        /// assigning the same option again does nothing; OnNavigatedTo therefore refreshes
        /// explicitly.
        /// </summary>
        public SharingOption Option
        {
            get { return _option; }
            set
            {
                if (this.Set<SharingOption>("Option", ref _option, value) && !IsInDesignMode)
                {
                    OnShareChanged();
                }
            }
        }
        /// <summary>
        /// Accounts of the current target's type only; ReloadAccounts clears and refills this same
        /// collection rather than replacing it.
        /// </summary>
        public ObservableCollection<AccountViewModel> Accounts
        {
            get { return this._accounts; }
            protected set { this.Set<ObservableCollection<AccountViewModel>>("Accounts", ref _accounts, value); }
        }

        /// <summary>
        /// Replaced wholesale by RefreshTemplates; null when the option has no template source.
        /// </summary>
        public ObservableCollection<TemplateViewModel> Templates
        {
            get { return this._templates; }
            protected set { this.Set<ObservableCollection<TemplateViewModel>>("Templates", ref _templates, value); }
        }


        /// <summary>
        /// OnExportTemplateChanged runs on every assignment, whether or not the value changed, and
        /// the PropertyChanged handler from InitializeSharePoint reacts to the notification Set
        /// raises.
        /// </summary>
        public TemplateViewModel ExportTemplate
        {
            get { return _exportTemplate; }
            set
            {
                this.Set<TemplateViewModel>("ExportTemplate", ref _exportTemplate, value);
                OnExportTemplateChanged();
            }
        }

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set { this.Set<bool>("IsEnabled", ref _isEnabled, value); }
        }

        /// <summary>
        /// Image quality and scale chosen for the export; the scale is mirrored as a whole
        /// percentage by OnExportOptionsChanged.
        /// </summary>
        public ExportOptionsModel ExportOptions
        {
            get { return this._exportOptions; }
            set { this.Set<ExportOptionsModel>("ExportOptions", ref _exportOptions, value); }
        }

        /// <summary>
        /// True from the start of DoPublishJob until the document model is ready, just before the
        /// job dialog opens.
        /// </summary>
        public bool PreparingToExport
        {
            get { return _preparingToExport; }
            set { this.Set<bool>("PreparingToExport", ref _preparingToExport, value); }
        }

        public string FreeFeaturesCountLabel
        {
            get { return _freeFeaturesCountLabel; }
            set { this.Set<string>("FreeFeaturesCountLabel", ref _freeFeaturesCountLabel, value); }
        }

        /// <summary>
        /// IsTrialExpired is computed from this, so a real change also raises its notification.
        /// </summary>
        public LicenseState LicenseState
        {
            get { return _licenseState; }
            set
            {
                if (Set("LicenseState", ref _licenseState, value))
                {
                    RaisePropertyChanged("IsTrialExpired");
                }
            }
        }

        /// <summary>
        /// Only Expired counts; this drives the watermark flag and the free-count decrement after a
        /// completed publish.
        /// </summary>
        public bool IsTrialExpired { get { return LicenseState == LicenseState.Expired; } }

        /// <summary>
        /// Call from code behind
        /// </summary>
        /// <param name="option"></param>
        public void SetOption(SharingOption option)
        {
            Option = option;
        }


        /// <summary>
        /// Order matters: services are resolved first because CheckCanBePublish and DoPublishJob
        /// use them, and every target's options object is created before Option is set because that
        /// assignment can run RefreshShareOptions. Account messages reload the list through
        /// Dispatcher.Invoke, which runs ReloadAccounts on the dispatcher thread and waits for it.
        /// </summary>
        protected override void Initialize()
        {
            var ioc = PDRuntimeContext.Current.IoC;
            _messenger = ioc.Resolve<IMessenger>();
            _jobManager = ioc.Resolve<IJobManager>();
            _licenseService = ioc.Resolve<ILicenseService>();

            InitializeCommands();
            AddEvent(EventShareChanged, OnShareChanged);
            AddEvent(EventPublishOptionsChanged, OnPublishOptionsChanged);
            AddCommand(CommandGoToInfo, GoToInfoPage);
            AddCommand(CommandGoToOptions, GoToOptionsPage);
            AddCommand<SharingOption>(CommandAddAccount, DoAddAccount);
            AddCommand(CommandCheckCanBeShared, CheckCanBePublish);
            this._messenger.Subscribe<UIMsg.OnAccountAddedMessage>(this, msg => Dispatcher.Invoke(new Action(ReloadAccounts)));
            this._messenger.Subscribe<UIMsg.OnAccountChangedMessage>(this, msg => Dispatcher.Invoke(new Action(ReloadAccounts)));
            this._messenger.Subscribe<UIMsg.OnAccountRemovedMessage>(this, msg => Dispatcher.Invoke(new Action(ReloadAccounts)));
            this._messenger.Subscribe<OnLicenseChangedMessage>(this, OnLicenseChanged);
            this._messenger.Subscribe<OnFreeFeaturesInfoChangedMessage>(this, OnFreeFeaturesInfoChanged);
            InitializeConfluence();
            InitializeEasyDita();
            InitializeWordPress();
            InitializeSharePoint();
            InitializeHowTo();
            Option = SharingOption.SharePoint;
            base.AddEvent(EventExportOptionsChanged, OnExportOptionsChanged);
            // Seeds quality and scale from a fresh OutputDocumentOptions, then publishes the scale
            // percentage, overriding what any refresh above set.
            var opt = new OutputDocumentOptions();
            this.ExportOptions.ImageScale = opt.ImageScale;
            this.ExportOptions.ImageQuality = opt.ImageQuality;
            OnExportOptionsChanged();
            RefreshLicenseInfo();
        }

        /// <summary>
        /// extraData is read dynamically and must carry Document and PublishOption members; a
        /// missing member fails at run time. Document is set before Option because the refresh
        /// reads its saved parameters, and RefreshShareOptions is called again because the setter
        /// skips it for an unchanged option, so a changed option refreshes twice.
        /// </summary>
        public override void OnNavigatedTo(object extraData = null)
        {
            base.OnNavigatedTo(extraData);
            Document = ((dynamic)extraData).Document as ArticleViewModel;
            Option = (SharingOption)((dynamic)extraData).PublishOption;
            RefreshShareOptions();
        }

        /// <summary>
        /// Opens the modal account window for the given target; an unlisted option does nothing.
        /// The list on this page picks up a new account through the OnAccountAddedMessage
        /// subscription, not here.
        /// </summary>
        private void DoAddAccount(SharingOption option)
        {
            switch (option)
            {
                case SharingOption.Confluence:
                    new ConfluenceAccountWindow().ShowDialog();
                    break;
                case SharingOption.EasyDITA:
                    new EasyDitaAccountWindow().ShowDialog();
                    break;
                case SharingOption.HowTo:
                    new HowToAccountWindow().ShowDialog();
                    break;
                case SharingOption.WordPress:
                    new WordpressAccountWindow().ShowDialog();
                    break;
                case SharingOption.SharePoint:
                    new SharePointAccountWindow().ShowDialog();
                    break;
            }
        }

        /// <summary>
        /// Raised through the publish options changed event; only rechecks the publish command.
        /// </summary>
        private void OnPublishOptionsChanged()
        {
            CheckCanBePublish();
        }

        /// <summary>
        /// Mirrors the scale as an integer percentage for the view: scale 1.254 rounds to 1.25 and
        /// is stored as 125. Does nothing while ExportOptions is null.
        /// </summary>
        private void OnExportOptionsChanged()
        {
            var options = this.ExportOptions;
            if (options == null)
            {
                return;
            }
            SetValue(ValueExportOptionsScale, (int)(Math.Round(options.ImageScale, 2) * 100));
        }

        private void GoToInfoPage()
        {
            this._messenger.PublishInContext(new UINavigationMsg.GoToArticleMessage(UINavArticleTarget.Info));
        }

        private void GoToOptionsPage()
        {
            this._messenger.Publish(new UINavigationMsg.GoToWorkspaceMessage(UINavWorkspaceTarget.SettingsIntegrations));
        }

        /// <summary>
        /// Key for the scale percentage written by OnExportOptionsChanged and InitializeDesignTime.
        /// </summary>
        const string ValueExportOptionsScale = "export.options.scale";


        /// <summary>
        /// Event, command and value keys; ValuePublishAllow carries whether the license allows
        /// publishing for the current target.
        /// </summary>
        const string EventShareChanged = "share.changed";
        const string EventPublishOptionsChanged = "publish.options.changed";
        const string EventExportOptionsChanged = "export.options.changed";
        const string CommandCheckCanBeShared = "check.canbeshared";
        const string CommandGoToInfo = "goto.info";
        const string CommandGoToOptions = "goto.options";
        const string CommandAddAccount = "document.addaccount";
        const string ValuePublishAllow = "publish.allow";

        private SharingOption _option;
        private ArticleViewModel _document;
        private ObservableCollection<AccountViewModel> _accounts;
        private ObservableCollection<TemplateViewModel> _templates;
        private TemplateViewModel _exportTemplate;
        private bool _isEnabled;
        private ExportOptionsModel _exportOptions;
        private bool _preparingToExport;
        private string _freeFeaturesCountLabel;
        private LicenseState _licenseState;

        /// <summary>
        /// Resolved in Initialize; they stay null before it runs.
        /// </summary>
        private IMessenger _messenger;
        private IJobManager _jobManager;
        private ILicenseService _licenseService;

        private void InitializeCommands()
        {
        }

        /// <summary>
        /// Saves the settings and tracks the event first, so they are kept even if publishing later
        /// fails. The document is converted to a model in a task; the continuation runs on the
        /// captured synchronization context, so this must be called from a thread that has one,
        /// such as the UI thread.
        /// </summary>
        protected void DoPublishJob(string title, OutputJob job)
        {
            PreparingToExport = true;
            SavePublishOptions();
            // Analytics event for every publish attempt, with the dialog title as its type.
            string documentEvent = "desktop_app_publish_article";
            var properties = new Segment.Model.Properties {{"type", title}};
			ValteVikAnalytics.Track(documentEvent, properties);
            Task.Factory.StartNew(() => Document.ToModel())
                .ContinueWith(t =>
                              {
                                  // Back on the UI thread; t.Result rethrows if conversion failed.
                                  // The job is queued with the converted model before its modal
                                  // dialog opens. After the dialog closes, a completed job under
                                  // an expired trial uses up one free publish, except for HowTo,
                                  // and the command state is rechecked.
                                  PreparingToExport = false;
                                  var dialog = new PublishJobDialog(title, job);
                                  this._jobManager.AddToQueue(job, t.Result);
                                  dialog.ShowDialog();
                                  if (job.JobState == JobState.Completed && IsTrialExpired && Option!=SharingOption.HowTo)
                                  {
                                      _licenseService.DecrementExportPublishCount();
                                      CheckCanBePublish();
                                  }
                              },
                                  TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// Records account Id, template name, quality and scale under the option's name, e.g. key
        /// "SharePoint". A document with ManualOriginalFilePath gets its own entry; all others
        /// share one SingleParameters set. RefreshShareOptions reads these back.
        /// </summary>
        private void SavePublishOptions()
        {
            if (Document.ManualOriginalFilePath != null)
            {
                var param = GetCurrentManualParams();
                var accontId = GetCurrentAccountId();
                var template = GetCurrentTemplate();
                param.Publish[Option.ToString()] = new PublishParameters(accontId, template.Name, ExportOptions.ImageQuality, ExportOptions.ImageScale);
            }
            else
            {
                var param = GetCurrentSingleParams();
                var accontId = GetCurrentAccountId();
                var template = GetCurrentTemplate();
                param.Publish[Option.ToString()] = new PublishParameters(accontId, template.Name, ExportOptions.ImageQuality, ExportOptions.ImageScale);
            }
        }

        /// <summary>
        /// Creates the per-document entry on first use, so it does not return null; entries are
        /// keyed by the document's original file path.
        /// </summary>
        private ManualParameters GetCurrentManualParams()
        {
            var originalPath = Document.ManualOriginalFilePath;
            var dictionary = CoreGlobal.AppData.Options.Editor.ManualParameters;
            if (!dictionary.ContainsKey(originalPath))
            {
                dictionary[originalPath] = new ManualParameters();
            }
            return dictionary[originalPath];
        }

        /// <summary>
        /// One shared parameter set used for every document without an original file path.
        /// </summary>
        private SingleParameters GetCurrentSingleParams()
        {
            return CoreGlobal.AppData.Options.Editor.SingleParameters;
        }

        /// <summary>
        /// Id of the account selected for the current target, or Guid.Empty when none is selected;
        /// an option outside the five throws NotSupportedException.
        /// </summary>
        private Guid GetCurrentAccountId()
        {
            switch (Option)
            {
                case SharingOption.Confluence:
                    return ConfluenceOptions.SelectedAccount == null
                               ? Guid.Empty
                               : ConfluenceOptions.SelectedAccount.Id;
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

        private void OnShareChanged()
        {
            RefreshShareOptions();
        }


        /// <summary>
        /// Unlike ReloadAccounts(), this always selects the first account of the new list,
        /// discarding an earlier choice; for easyDITA the recent folders are reset too.
        /// </summary>
        private void RefreshShareOptions()
        {
            switch (Option)
            {
                case SharingOption.EasyDITA:
                    ReloadAccounts(typeof(EasyDitaAccount));
                    EasyDitaOptions.SelectedAccount = Accounts.FirstOrDefault();
                    EasyDitaOptions.RecentFolders = new ObservableCollection<PublishFolderModel>();
                    break;
                case SharingOption.Confluence:
                    ReloadAccounts(typeof(ConfluenceAccount));
                    ConfluenceOptions.SelectedAccount = Accounts.FirstOrDefault();
                    break;
                case SharingOption.HowTo:
                    ReloadAccounts(typeof(HowToAccount));
                    HowToOptions.SelectedAccount = Accounts.FirstOrDefault();
                    break;
                case SharingOption.WordPress:
                    ReloadAccounts(typeof(WordPressAccount));
                    WordPressOptions.SelectedAccount = Accounts.FirstOrDefault();
                    break;
                case SharingOption.SharePoint:
                    ReloadAccounts(typeof(SharePointAccount));
                    SharePointOptions.SelectedAccount = Accounts.FirstOrDefault();
                    break;
            }
        
            // Defaults used when nothing was saved for this option or there is no document; a
            // saved entry overrides all three. Example: a saved entry with scale 0.75 leaves
            // ExportOptions.ImageScale at 0.75 and the view value at 75.
            ImageQuality quality = (ImageQuality)100;
            double scale = 1;
            string lastTemplateName = null;
            if (Document != null)
            {
                if (Document.ManualOriginalFilePath != null)
                {
                    var param = GetCurrentManualParams();
                    if (param != null)
                    {
                        // Saved entries are keyed by the option's name, the same key
                        // SavePublishOptions writes.
                        if (param.Publish.ContainsKey(Option.ToString()))
                        {
                            var exOption = param.Publish[Option.ToString()];
                            
                            quality = exOption.ImageQuality;
                            scale = exOption.ImageScale;
                            lastTemplateName = exOption.TemplateName;
                        }
                    }
                }
                else
                {
                    var param = GetCurrentSingleParams();
                    if (param != null)
                    {
                        if (param.Publish.ContainsKey(Option.ToString()))
                        {
                            var exOption = param.Publish[Option.ToString()];
                            quality = exOption.ImageQuality;
                            scale = exOption.ImageScale;
                            lastTemplateName = exOption.TemplateName;
                        }
                    }
                }
            }
            if (ExportOptions != null)
            {
                ExportOptions.ImageQuality = quality;
                ExportOptions.ImageScale = scale;
            }

            // Templates must be rebuilt before CheckCanBePublish, which reads Templates.Count.
            RefreshTemplates(lastTemplateName);
            CheckCanBePublish();
            OnExportOptionsChanged();
        }

        /// <summary>
        /// Handler for the account added, changed and removed messages: refills the list for the
        /// current target but keeps an existing selection, choosing the first account only when
        /// none was selected.
        /// </summary>
        private void ReloadAccounts()
        {
            switch (Option)
            {
                case SharingOption.EasyDITA:
                    ReloadAccounts(typeof(EasyDitaAccount));
                    if (EasyDitaOptions.SelectedAccount == null)
                    {
                        EasyDitaOptions.SelectedAccount = Accounts.FirstOrDefault();
                    }
                    CheckCanBePublish();
                    break;
                case SharingOption.Confluence:
                    ReloadAccounts(typeof(ConfluenceAccount));
                    if (ConfluenceOptions.SelectedAccount == null)
                    {
                        ConfluenceOptions.SelectedAccount = Accounts.FirstOrDefault();
                    }
                    CheckCanBePublish();
                    break;
                case SharingOption.HowTo:
                    ReloadAccounts(typeof(HowToAccount));
                    if (HowToOptions.SelectedAccount == null)
                    {
                        HowToOptions.SelectedAccount = Accounts.FirstOrDefault();
                    }
                    CheckCanBePublish();
                    break;
                case SharingOption.WordPress:
                    ReloadAccounts(typeof(WordPressAccount));
                    if (WordPressOptions.SelectedAccount == null)
                    {
                        WordPressOptions.SelectedAccount = Accounts.FirstOrDefault();
                    }
                    CheckCanBePublish();
                    break;
                case SharingOption.SharePoint:
                    ReloadAccounts(typeof(SharePointAccount));
                    if (SharePointOptions.SelectedAccount == null)
                    {
                        SharePointOptions.SelectedAccount = Accounts.FirstOrDefault();
                    }
                    CheckCanBePublish();
                    break;
                default:
                    return;
            }
        }

        /// <summary>
        /// Matches the exact runtime type, so subclasses of the given account type are left out.
        /// The collection is cleared and refilled in place, so bound views see the changes on the
        /// same instance.
        /// </summary>
        private void ReloadAccounts(Type providerType)
        {
            Accounts.Clear();
            foreach (var account in CoreGlobal.Workspace.Accounts.Where(a => a.GetType() == providerType))
            {
                Accounts.Add(account.ToViewModel());
            }
        }

        /// <summary>
        /// Template used for publishing: the one whose Id matches ExportTemplate within the current
        /// target's templates, else the first there, else null. SharePoint draws from article
        /// templates in the order Word, PDF, HTML. This list uses interfaces while
        /// GetAvailableTemplates uses concrete classes; they meet only through the Id.
        /// </summary>
        private ITemplate GetCurrentTemplate()
        {
            IEnumerable<ITemplate> source;
            switch (Option)
            {
                case SharingOption.EasyDITA:
                    source = CoreGlobal.Workspace.Templates.OfType<IDitaTemplate>();
                    break;
                case SharingOption.Confluence:
                    source = CoreGlobal.Workspace.Templates.OfType<IConfluenceTemplate>();
                    break;
                case SharingOption.HowTo:
                    source = CoreGlobal.Workspace.Templates.OfType<IWordPressTemplate>();
                    break;
                case SharingOption.WordPress:
                    source = CoreGlobal.Workspace.Templates.OfType<IWordPressTemplate>();
                    break;
                case SharingOption.SharePoint:
                    var htmlTemplates = CoreGlobal.Workspace.Templates.OfType<IArticleTemplate>();
                    source = htmlTemplates.OfType<IWordTemplate>().Cast<ITemplate>()
                        .Concat(htmlTemplates.OfType<IPdfTemplate>())
                        .Concat(htmlTemplates.OfType<IHtmlTemplate>());
                    break;
                default:
                    return null;
            }
            if (source == null)
            {
                return null;
            }

            ITemplate current = null;
            var templateModel = this.ExportTemplate;
            if (templateModel != null)
            {
                // ExportTemplate may still belong to the previous target; then no Id matches and
                // the first template of this target is used.
                current = source.FirstOrDefault(t => t.Id == templateModel.Id);
            }
            return current ?? source.FirstOrDefault();
        }

        /// <summary>
        /// Rebuilds the template list for the current target; under SharePoint each name gets its
        /// type appended, e.g. Basic becomes "Basic - (PDF)". An empty list disables the easyDITA,
        /// WordPress, HowTo and SharePoint publish commands and a non-empty one enables them. With
        /// no template source both Templates and ExportTemplate are cleared.
        /// </summary>
        private void RefreshTemplates(string lastTemplateName = null)
        {           
            var templates = GetAvailableTemplates();
            var addFileTypeToName = Option == SharingOption.SharePoint;
            if (templates != null)
            {
                if (addFileTypeToName)
                {
                    Templates = new ObservableCollection<TemplateViewModel>(
                        templates.Select(t =>
                        {
                            var res = t.ToViewModel();
                            string ext = string.Empty;
                            if (t is IWordTemplate)
                            {
                                ext = "Word";
                            }
                            else if (t is IPdfTemplate)
                            {
                                ext = "PDF";
                            }
                            else if (t is IHtmlTemplate)
                            {
                                ext = "Html";
                            }

                            if (!String.IsNullOrEmpty(ext))
                            {
                                res.Name += String.Format(" - ({0})", ext);
                            }
                            return res;
                        }));
                }
                else
                {
                    Templates = new ObservableCollection<TemplateViewModel>(
                        templates.Select(t => { return t.ToViewModel(); }));
                }
                // The template is restored by its saved plain name, matched to the listed entry by
                // id so a " - (Word)" style suffix does not matter; otherwise the first is used.
                var lastTemplate = templates.FirstOrDefault(t => t.Name == lastTemplateName);
                var selectedTemplate = (lastTemplate == null ? null : Templates.FirstOrDefault(q => q.Id == lastTemplate.Id))
                                       ?? Templates.FirstOrDefault();


                // Assigning ExportTemplate runs OnExportTemplateChanged and, through
                // PropertyChanged, the SharePoint extension update.
                ExportTemplate = selectedTemplate;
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
                Templates = null;
                ExportTemplate = null;
            }

            
        }

        /// <summary>
        /// Lists the concrete template classes for the target, or the Word, PDF and HTML article
        /// templates for SharePoint. The result is a deferred query, so each enumeration reads the
        /// workspace again.
        /// </summary>
        private IEnumerable<ITemplate> GetAvailableTemplates()
        {
            IEnumerable<ITemplate> source;
            switch (Option)
            {
                case SharingOption.EasyDITA:
                    source = CoreGlobal.Workspace.Templates.OfType<DitaArticleTemplate>();
                    break;
                case SharingOption.Confluence:
                    source = CoreGlobal.Workspace.Templates.OfType<ConfluenceArticleTemplate>();
                    break;
                case SharingOption.HowTo:
                    source = CoreGlobal.Workspace.Templates.OfType<WordPressArticleTemplate>();
                    break;
                case SharingOption.WordPress:
                    source = CoreGlobal.Workspace.Templates.OfType<WordPressArticleTemplate>();
                    break;
                case SharingOption.SharePoint:
                    var htmlTemplates = CoreGlobal.Workspace.Templates.OfType<IArticleTemplate>();
                    source = htmlTemplates.OfType<IWordTemplate>().Cast<ITemplate>()
                        .Concat(htmlTemplates.OfType<IPdfTemplate>())
                        .Concat(htmlTemplates.OfType<IHtmlTemplate>());
                    break;
                default:
                    return null;
            }
            return source;
        }

        /// <summary>
        /// Converts on the calling thread; DoPublishJob does its own conversion in a task.
        /// </summary>
        protected DocumentArticle GetDocument()
        {
            return Document.ToModel();
        }

        /// <summary>
        /// Refreshes the free-count label and then sets only the current target's publish command.
        /// Except for HowTo, each also needs _licenseService.CanExportPublish, and
        /// ValuePublishAllow mirrors that flag, always true for HowTo. Example: easyDITA with
        /// account and file but autogeneration off and no assets folder stays disabled.
        /// </summary>
        protected void CheckCanBePublish()
        {
            IsEnabled = this.Accounts.Count        != 0 || this.Templates.Count == 0;
            FreeFeaturesCountLabel = LicenseUIHelper.GetFreeFeaturesCountLabelText(_licenseService, true);
            switch (Option)
            {
                case SharingOption.EasyDITA:
                    var dita = EasyDitaOptions;
                    var opt1 = dita.SelectedResource != null && dita.SelectedAccount != null;
                    opt1 &= dita.AutogenerateAssetsFolder || dita.AssetsFolder != null;
                    opt1 = opt1 && _licenseService.CanExportPublish;
                    ChangeCommandState(CommandPublishEasyDita, opt1);
                    SetValue(ValuePublishAllow, _licenseService.CanExportPublish);
                    break;
                case SharingOption.Confluence:
                    var conf = ConfluenceOptions;
                    var opt2 = (conf.SelectedAccount != null) && (conf.SelectedPage != null);
                    opt2 = opt2 && _licenseService.CanExportPublish;
                    ChangeCommandState(CommandPublishConfluence, opt2);
                    SetValue(ValuePublishAllow, _licenseService.CanExportPublish);
                    break;
                case SharingOption.HowTo:
                    var howTo = HowToOptions;
                    var opt3 = (howTo.SelectedAccount != null) && (howTo.SelectedPost != null);
                    ChangeCommandState(CommandPublishHowTo, opt3);
                    SetValue(ValuePublishAllow, true);
                    break;
                case SharingOption.WordPress:
                    var wp = WordPressOptions;
                    var opt4 = (wp.SelectedAccount != null) && (wp.SelectedPost != null);
                    opt4 = opt4 && _licenseService.CanExportPublish;
                    ChangeCommandState(CommandPublishWordPress, opt4);
                    SetValue(ValuePublishAllow, _licenseService.CanExportPublish);
                    break;
                case SharingOption.SharePoint:
                    var sp = SharePointOptions;
                    // SharePoint needs accounts and templates listed, a destination and a file
                    // name; the selected account itself is not checked here.
                    var opt5 = Accounts.Count != 0
                               && Templates.Count != 0;
                    if (sp.SelectedDest == null || string.IsNullOrEmpty(sp.FileName))
                    {
                        opt5 = false;
                    }
                    opt5 = opt5 && _licenseService.CanExportPublish;
                    ChangeCommandState(CommandPublishSharePoint, opt5);
                    SetValue(ValuePublishAllow, _licenseService.CanExportPublish);
                    break;
                default:
                    return;
            }
        }

        /// <summary>
        /// Looks the template up in the workspace by Id, because the list holds view models; an
        /// HTML template under SharePoint shows the scripting note, anything else clears it.
        /// </summary>
        void OnExportTemplateChanged()
        {
            if (this.Option == SharingOption.SharePoint && this.ExportTemplate != null
                && CoreGlobal.Workspace.Templates.FirstOrDefault(t => t.Id == ExportTemplate.Id) is IHtmlTemplate)
            {
                SharePointWarning = "Note: Turn scripting capabilities on in SharePoint";
            }
            else
            {
                SharePointWarning = null;
            }
        }
        /// <summary>
        /// License messages are handled on the dispatcher thread, where LicenseState raises its
        /// notifications.
        /// </summary>
        private void OnLicenseChanged(OnLicenseChangedMessage e)
        {
            Dispatcher.Invoke(new Action(RefreshLicenseInfo));
        }

        private void OnFreeFeaturesInfoChanged(OnFreeFeaturesInfoChangedMessage e)
        {
            FreeFeaturesCountLabel = LicenseUIHelper.GetFreeFeaturesCountLabelText(_licenseService, true);
        }

        /// <summary>
        /// Setting LicenseState also refreshes IsTrialExpired for bindings.
        /// </summary>
        private void RefreshLicenseInfo()
        {
            LicenseState = this._licenseService.State;
        }


        /// <summary>
        /// Sample data for the designer. Option is set last, and in design mode its setter skips
        /// the refresh that would otherwise replace these accounts and templates.
        /// </summary>
        protected override void InitializeDesignTime()
        {
            Accounts = new ObservableCollection<AccountViewModel>(
                new[]
                {
                    new AccountViewModel(Guid.NewGuid(), "EasyDITA", "dummy1@mail.example")
                    {
                        Info = "workspace1.easydita.example"
                    },
                    new AccountViewModel(Guid.NewGuid(), "EasyDITA", "dummy2@mail.example")
                    {
                        Info = "workspace2.easydita.example"
                    },
                    new AccountViewModel(Guid.NewGuid(), "EasyDITA", "dummy3@mail.example")
                    {
                        Info = "workspace3.easydita.example"
                    },
                });
            Templates = new ObservableCollection<TemplateViewModel>
            {
                new TemplateViewModel(Guid.NewGuid(), "Basic", @"C:\temp\preview.png"),
                new TemplateViewModel(Guid.NewGuid(), "Modern", @"C:\temp\preview.png"),
            };
            ExportTemplate = Templates[0];
            ExportOptions = new ExportOptionsModel {ImageQuality = (ImageQuality)75, ImageScale = 0.9};
            FreeFeaturesCountLabel = "You have only 3 articles to publish left";
            SetValue(ValueExportOptionsScale, 90);
            Option = SharingOption.Confluence;
            IsEnabled = true;
        }
        /// <summary>
        /// Options for the WordPress target: account and post.
        /// </summary>
        public WordPress WordPressOptions
        {
            get { return _wordpressOptions; }
            set { this.Set<WordPress>("WordPressOptions", ref _wordpressOptions, value); }
        }

        private WordPress _wordpressOptions;
        private const string CommandWordPressBrowse = "wordpress.browse";
        private const string CommandPublishWordPress = "publish.wordpress";

        /// <summary>
        /// Resolved in InitializeWordPress and passed to each WordPressJob.
        /// </summary>
        private IWordPressProviderFactory _wordPressProviderFactory;

        /// <summary>
        /// Registers the WordPress commands; a fresh options object drops any earlier account or
        /// post.
        /// </summary>
        protected void InitializeWordPress()
        {
            _wordPressProviderFactory = PDRuntimeContext.Current.IoC.Resolve<IWordPressProviderFactory>();
            this.AddCommand(CommandWordPressBrowse, DoWordPressBrowse);
            AddCommand(CommandPublishWordPress, DoPublishWordPress);
            WordPressOptions = new WordPress();
        }

        /// <summary>
        /// Same shape as the Confluence publish: account looked up by Id, scale rounded to two
        /// decimals, watermark under an expired trial; any exception while building the job ends in
        /// the generic error box.
        /// </summary>
        protected void DoPublishWordPress()
        {
            try
            {
                var opt = WordPressOptions;
                var account = (WordPressAccount)CoreGlobal.Workspace.Accounts.First(a => a.Id == opt.SelectedAccount.Id);
                var outputOptions = new OutputDocumentOptions
                {
                    ImageQuality = ExportOptions.ImageQuality,
                    ImageScale = Math.Round(ExportOptions.ImageScale, 2)
                };

                var jobProperties = new WordPressJobProperties(account, (IWordPressTemplate)GetCurrentTemplate(), opt.SelectedPost)
                {
                    OutputOptions = outputOptions,
                    HasWatermark = IsTrialExpired
                };
                var wordpressJob = new WordPressJob(_wordPressProviderFactory, jobProperties);

                DoPublishJob("Publish Guide to WordPress", wordpressJob);
            }
            catch (Exception ex)
            {
                PDMessageBox.Error("Error", "Unknown error occurred.");
            }
        }
        /// <summary>
        /// Opens the post picker for the selected WordPress account, preselecting the current post;
        /// First throws if the account Id is no longer in the workspace.
        /// </summary>
        private void DoWordPressBrowse()
        {
            var import = WordPressOptions;
            var account = (WordPressAccount) CoreGlobal.Workspace.Accounts.First(a => a.Id == import.SelectedAccount.Id);
            var dialog = new WordPressBrowseDialog();
            dialog.ShowDialog(new WordPressBrowseDialogContext(account,
                CheckBlogPostSelection, OnBlogPostSelected)
            {
                Title = "Please choose a blog post",
                Selected = import.SelectedPost
            });
        }

        /// <summary>
        /// Accepts every post.
        /// </summary>
        bool CheckBlogPostSelection(Post post)
        {
            return true;
        }


        /// <summary>
        /// Stores the post and rechecks; WordPress needs an account, a post and the license
        /// allowance.
        /// </summary>
        protected bool OnBlogPostSelected(Post blogPost)
        {
            
            WordPressOptions.SelectedPost = blogPost;
            CheckCanBePublish();
            return true;
        }

        /// <summary>
        /// Design-time sample account and post for the WordPress panel; compiled only in DEBUG
        /// builds.
        /// </summary>
        [Conditional("DEBUG")]
        private void InitializeWordPressDesignTime()
        {
            WordPressOptions = new WordPress
            {
                SelectedAccount = Accounts[0],
                SelectedPost = new Post { Name = "Blog Post Name", Link = "http://wordpress.org.blogname/postname" }
            };
        }
    }
}
