/*
 * Drives the export page for one article: it lets the user pick an output format, a matching
 * template and image quality and scale, then runs a local export job for the article. Navigation
 * supplies the document and format, and each change of format reloads the last-used settings for
 * that format from the shared editor options, keyed by the article's manual file path or by one
 * shared single-document record. An export shows a save-file or folder dialog, writes the current
 * settings back into those options, converts the article to its model on a background task, and
 * then queues the job and shows a progress dialog on the UI thread. License messages keep the
 * trial state and the free-export label current, and a completed export while the trial is expired
 * uses up one free export.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Win32;
using BelreVia;
using BelreVia.Metro;
using BelreVia.Metro.Dialogs.Export;
using BelreVia.Metro.Models;
using SOLVARIO.Common;
using static SOLVARIO.Common.AppMessages;
using SOLVARIO.Common.Job;
using SOLVARIO.Common.FileSystem;
using SOLVARIO.Common.Data;
using SOLVARIO.Common.Data.Template;
using SOLVARIO.Core.Services;
using SOLVARIO.Core.UI;
using SOLVARIO.Outputs.Job;
using SOLVARIO.Outputs.Local.Dita;
using SOLVARIO.Outputs.Local.Html;
using SOLVARIO.Outputs.Local.Pdf;
using SOLVARIO.Outputs.Local.Word;
using SOLVARIO.Outputs.Local.Xml;
using SOLVARIO.Outputs.Local.Image;
using SOLVARIO.UI.Data;
using Se7enRedLines.UI.MVVM;
using Segment.Model;
using OutputJob = SOLVARIO.Common.Job.OutputJob;


namespace BelreVia.Metro
{
    public class ArticleMenuExportPageViewModel : PageViewModel
    {

        #region Fields

        private ArticleViewModel _document;
        private ExportOption _exportOption;
        private ObservableCollection<TemplateViewModel> _exportTemplates;
        private TemplateViewModel _exportTemplate;
        private ExportOptionsModel _exportOptions;
        private bool _preparingToExport;
        private string _freeFeaturesCountLabel;
        private LicenseState _licenseState;

        /// <summary>
        /// Names passed to SetValue, AddEvent and AddCommand; the scale value holds the percentage
        /// form of ImageScale and the allow value gates exporting.
        /// </summary>
        private const string ValueExportOptionsScale = "export.options.scale";
        private const string ValueExportAllow = "export.allow";
        private const string EventExportChanged = "export.changed";
        private const string EventExportOptionsChanged = "export.options.changed";
        private const string CommandExport = "export";
        private const string CommandGoToInfo = "goto.info";

        private IJobManager _jobManager;
        private IMessenger _messenger;
        private ILicenseService _licenseService;

        #endregion

        #region Public properties

        public ArticleViewModel Document
        {
            get { return _document; }
            set
            {
                Set("Document", ref _document, value);
            }
        }

        public ExportOption ExportOption
        {
            get { return _exportOption; }
            set
            {
                // Set only returns true when the value actually changed, so picking the same
                // format again does not reload settings or templates.
                if (Set("ExportOption", ref _exportOption, value)) OnExportChanged();
            }
        }

        public ObservableCollection<TemplateViewModel> ExportTemplates
        {
            get { return _exportTemplates; }
            protected set
            {
                Set("ExportTemplates", ref _exportTemplates, value);
            }
        }

        public TemplateViewModel ExportTemplate
        {
            get { return _exportTemplate; }
            set
            {
                Set("ExportTemplate", ref _exportTemplate, value);
            }
        }

        public ExportOptionsModel ExportOptions
        {
            get { return _exportOptions; }
            set
            {
                Set("ExportOptions", ref _exportOptions, value);
            }
        }

        public bool PreparingToExport
        {
            get { return _preparingToExport; }
            set
            {
                Set("PreparingToExport", ref _preparingToExport, value);
            }
        }

        public string FreeFeaturesCountLabel
        {
            get { return _freeFeaturesCountLabel; }
            set
            {
                Set("FreeFeaturesCountLabel", ref _freeFeaturesCountLabel, value);
            }
        }

        public LicenseState LicenseState
        {
            get { return _licenseState; }
            set
            {
                // IsTrialExpired is computed from LicenseState, so change notification for it has
                // to be raised here by hand.
                if (Set("LicenseState", ref _licenseState, value))
                    RaisePropertyChanged("IsTrialExpired");
            }
        }

        public bool IsTrialExpired
        {
            get { return LicenseState == LicenseState.TrialExpired; }
        }

        #endregion

        protected override void Initialize()
        {
            // The services are resolved before ExportOption is first assigned, because that
            // assignment triggers RefreshExportOptions, which already reads _licenseService.
            var ioc = PDRuntimeContext.Current.IoC;
            _messenger = ioc.Resolve<IMessenger>();
            _jobManager = ioc.Resolve<IJobManager>();
            _licenseService = ioc.Resolve<ILicenseService>();

            _messenger.Subscribe<OnLicenseChangedMessage>(this, OnLicenseChanged);
            _messenger.Subscribe<OnFreeFeaturesInfoChangedMessage>(this, OnFreeFeaturesInfoChanged);

            // At this point Document and ExportOptions are still null, so the refresh this
            // triggers keeps the defaults and skips writing image options; the explicit
            // OnExportChanged call below repeats it once ExportOptions exists.
            ExportOption = ExportOption.Word;
            ExportTemplates = new ObservableCollection<TemplateViewModel>();
            ExportOptions = new ExportOptionsModel
            {
                ImageQuality = ImageQuality.Best,
                ImageScale = 1.0d,
            };
            OnExportOptionsChanged();

            AddEvent(EventExportChanged, OnExportChanged);
            AddEvent(EventExportOptionsChanged, OnExportOptionsChanged);
            AddCommand(CommandExport, DoExport);
            AddCommand(CommandGoToInfo, GoToInfo);

            OnExportChanged();

            RefreshLicenseInfo();
        }

        public override void OnNavigatedTo(object extraData = null)
        {
            base.OnNavigatedTo(extraData);

            // extraData is read late-bound and must expose Document and ExportOption members; a
            // missing member throws a runtime binder exception.
            dynamic data = extraData;
            Document = data.Document as ArticleViewModel;
            ExportOption = data.ExportOption;

            // Called explicitly because the ExportOption setter only refreshes when the format
            // changes, while the new Document still needs its saved settings loaded.
            RefreshExportOptions();
        }

        private void DoExport()
        {
            // Any ExportOption value not listed here does nothing.
            switch (ExportOption)
            {
                case ExportOption.Word:
                    DoExportWord();
                    break;
                case ExportOption.Dita:
                    DoExportDita();
                    break;
                case ExportOption.Image:
                    DoExportImagesAsync();
                    break;
                case ExportOption.Xml:
                    DoExportXml();
                    break;
                case ExportOption.Html:
                    DoExportHtml();
                    break;
                case ExportOption.Pdf:
                    DoExportPdf();
                    break;
            }
        }

        private void DoExportWord()
        {
            string fileName;

            // get out file path
            if (!OpenSaveFileDialog(Document.Title, ".docx", "Word 2007-2013|*.docx", out fileName)) return;

            var template = GetCurrentTemplate();

            var options = new OutputDocumentOptions
            {
                ImageQuality = ExportOptions.ImageQuality,
                ImageScale = Math.Round(ExportOptions.ImageScale, 2),
            };

            // The watermark flag follows the trial state at the moment the job is built, not the
            // state when it later runs.
            var jobOptions = new WordJobProperties((IWordTemplate)template, fileName) { OutputOptions = options, HasWatermark = IsTrialExpired };
            var job = new WordLocalJob(jobOptions);
            DoExportJob("Export Guide to Word", job);
        }

        private bool OpenSaveFileDialog(string name, string defaultExt, string filter, out string fileName)
        {
            // get out file path
            var dialog = new SaveFileDialog
            {
                DefaultExt = defaultExt,
                Filter = filter,
            };

            // An empty or null title gives a generated file name; otherwise the title is turned
            // into a valid file name with the default extension.
            dialog.FileName = string.IsNullOrEmpty(name)
                ? PdFileHelper.GetRandomUserFriendlyFileName(dialog.DefaultExt)
                : PdFileHelper.GetValidFileName(name, dialog.DefaultExt);

            // ShowDialog returns a nullable bool, so comparing with true treats both cancel
            // (false) and null as no file chosen.
            if (dialog.ShowDialog(PDRuntimeContext.Current.Window) != true)
            {
                fileName = null;
                return false;
            }

            fileName = dialog.FileName;
            return true;
        }

        private void DoExportXml()
        {
            DoExportXml(".xml", "XML|*.xml");
        }

        /// <summary>
        /// Takes the extension and filter as parameters so the same XML job setup can be reused
        /// with another extension; the parameterless overload passes .xml.
        /// </summary>
        private void DoExportXml(string defaultExt, string filter)
        {
            string fileName;

            // get out file path
            if (!OpenSaveFileDialog(Document.Title, defaultExt, filter, out fileName)) return;

            var template = (IXmlTemplate)GetCurrentTemplate();

            var options = new OutputDocumentOptions
            {
                ImageQuality = ExportOptions.ImageQuality,
                ImageScale = Math.Round(ExportOptions.ImageScale, 2)
            };

            var jobOptions = new XmlJobProperties(template, fileName) { OutputOptions = options, HasWatermark = IsTrialExpired };
            var job = new XmlLocalJob(jobOptions);
            DoExportJob("Export Guide to XML", job);
        }

        private void DoExportHtml()
        {
            string fileName;

            // get out file path
            if (!OpenSaveFileDialog(Document.Title, ".html", "HTML|*.html", out fileName)) return;

            var template = GetCurrentTemplate();

            var options = new OutputDocumentOptions
            {
                ImageQuality = ExportOptions.ImageQuality,
                ImageScale = Math.Round(ExportOptions.ImageScale, 2),
            };

            var jobOptions = new HtmlLocalJobOptions((IHtmlTemplate)template, fileName)
            {
                OutputOptions = options,
                HasWatermark = IsTrialExpired
            };
            var job = new HtmlLocalJob(jobOptions);
            DoExportJob("Export Guide to HTML", job);
        }

        private void DoExportPdf()
        {
            string fileName;

            // get out file path
            if (!OpenSaveFileDialog(Document.Title, ".pdf", "PDF|*.pdf", out fileName)) return;

            var template = GetCurrentTemplate();

            var options = new OutputDocumentOptions
            {
                ImageQuality = ExportOptions.ImageQuality,
                ImageScale = Math.Round(ExportOptions.ImageScale, 2),
            };

            var jobOptions = new PdfJobProperties((IPdfTemplate)template, fileName) { OutputOptions = options, HasWatermark = IsTrialExpired, IncludeSlidesInToC = false };
            var job = new PdfLocalJob(jobOptions);
            DoExportJob("Export Guide to PDF", job);
        }

        /// <summary>
        /// Returns null for formats without templates (Image); otherwise it looks up the selected
        /// ExportTemplate by Id among the live templates, and First throws if none has that Id.
        /// </summary>
        private ITemplate GetCurrentTemplate()
        {
            var templates = GetAvailableTemplates();
            if (templates == null)
                return null;
            var templateModel = ExportTemplate;
            return templates.First(t => t.Id == templateModel.Id);
        }

        /// <summary>
        /// Picks workspace templates by concrete type for the current format; Image has no case and
        /// returns null, which RefreshTemplates turns into empty template properties.
        /// </summary>
        private IEnumerable<ITemplate> GetAvailableTemplates()
        {
            switch (ExportOption)
            {
                case ExportOption.Word:
                    return CoreGlobal.Workspace.Templates.OfType<WordArticleTemplate>();
                case ExportOption.Xml:
                    return CoreGlobal.Workspace.Templates.OfType<XmlArticleTemplate>();
                case ExportOption.Html:
                    return CoreGlobal.Workspace.Templates.OfType<HtmlArticleTemplate>();
                case ExportOption.Pdf:
                    return CoreGlobal.Workspace.Templates.OfType<PdfArticleTemplate>();
                case ExportOption.Dita:
                    return CoreGlobal.Workspace.Templates.OfType<DitaArticleTemplate>();
                default:
                    return null;
            }
        }

        /// <summary>
        /// Despite the name, this runs synchronously: a new folder is created and exported to at
        /// once, an existing empty folder is used directly, and a non-empty one first needs OK in a
        /// confirmation box.
        /// </summary>
        private void DoExportImagesAsync()
        {
            var dialog = new System.Windows.Forms.FolderBrowserDialog();
            if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK) return;

            var outputPath = dialog.SelectedPath;
            if (!Directory.Exists(outputPath))
            {
                Directory.CreateDirectory(outputPath);
                DoExportImages(outputPath);
            }
            else
            {
                // if dir has files ask if we want to overwrite or not
                if (Directory.EnumerateFileSystemEntries(outputPath).Any())
                {
                    PDMessageBox.Ask("ValteVik", "Directory is not empty. Files would be overwritten. Do you want to continue?",
                    result =>
                    {
                        // The export only starts from inside the callback, so cancelling the
                        // prompt leaves the folder untouched.
                        if (result == MessageBoxResult.OK)
                            DoExportImages(outputPath);
                    });
                }
                else
                {
                    DoExportImages(outputPath);
                }

            }
        }

        private void DoExportImages(string outputPath)
        {
            var options = new OutputDocumentOptions
            {
                ImageQuality = ExportOptions.ImageQuality,
                ImageScale = Math.Round(ExportOptions.ImageScale, 2),
            };

            // Image jobs take no template, so only the output folder and the image options are
            // passed.
            var jobOptions = new ImageJobProperties(outputPath, "") { OutputOptions = options, HasWatermark = IsTrialExpired };
            var job = new ImageLocalJob(jobOptions);
            DoExportJob("Export Guide as Images", job);
        }

        /// <summary>
        /// Shared tail of every export: it marks the page busy, records the current settings, sends
        /// an analytics event with the job title as its type, and converts the document off the UI
        /// thread.
        /// </summary>
        protected void DoExportJob(string title, OutputJob job)
        {
            PreparingToExport = true;

            SaveExportOptions();

            var eventName = "desktop_app_export_article";
            var properties = new Segment.Model.Properties { { "type", title } };
            ValteVikAnalytics.Track(eventName, properties);

            // GetDocument runs on a pool thread; the continuation is scheduled on the captured
            // synchronization context so that resetting PreparingToExport and opening the dialog
            // happen on the UI thread.
            Task.Factory.StartNew(() => GetDocument())
                .ContinueWith(t =>
                {
                    PreparingToExport = false;

                    var exportWindow = new ExportJobDialog(title, job);
                    // The job is queued only after the dialog is created, and ShowDialog blocks
                    // this continuation until the user closes it, so JobState below reflects the
                    // job at close time.
                    _jobManager.AddToQueue(job, t.Result);
                    exportWindow.ShowDialog();

                    // Only a completed export under an expired trial consumes a free export; the
                    // refresh then updates the label and the allow flag from the service's new
                    // counts.
                    if (job.JobState == JobState.Completed && IsTrialExpired)
                    {
                        _licenseService.DecrementExportPublishCount();
                        RefreshExportOptions();
                    }
                }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// Settings are stored under the format name, for example "Word", in the per-manual or
        /// shared single-document export dictionary; for Image the template name is null because
        /// GetCurrentTemplate returns null.
        /// </summary>
        private void SaveExportOptions()
        {
            Dictionary<string, ExportParameters> exports;
            if (Document.ManualOriginalFilePath != null)
            {
                exports = GetCurrentManualParams().Export;
            }
            else
            {
                exports = GetCurrentSingleParams().Export;
            }

            var template = GetCurrentTemplate();
            // ImageScale is stored as entered, while the jobs themselves receive it rounded to two
            // decimals.
            exports[ExportOption.ToString()] = new ExportParameters(template?.Name,
                ExportOptions.ImageQuality,
                ExportOptions.ImageScale);
        }

        /// <summary>
        /// Creates and stores an empty ManualParameters for a path seen for the first time, so
        /// later reads by path always find an entry.
        /// </summary>
        private ManualParameters GetCurrentManualParams()
        {
            var path = Document.ManualOriginalFilePath;
            var manuals = CoreGlobal.AppData.Options.Editor.ManualParameters;
            if (!manuals.ContainsKey(path))
            {
                manuals[path] = new ManualParameters();
            }
            return manuals[path];
        }

        private SingleParameters GetCurrentSingleParams()
        {
            var single = CoreGlobal.AppData.Options.Editor.SingleParameters;
            return single;
        }

        private void DoExportDita()
        {
            string defaultExt = ".dita";
            string filter = "DITA|*.dita";

            string fileName;

            // get out file path
            if (!OpenSaveFileDialog(Document.Title, defaultExt, filter, out fileName)) return;

            var template = (IDitaTemplate)GetCurrentTemplate();

            var options = new OutputDocumentOptions
            {
                ImageQuality = ExportOptions.ImageQuality,
                ImageScale = Math.Round(ExportOptions.ImageScale, 2)
            };

            var jobOptions = new DitaJobProperties(template, fileName) { OutputOptions = options, HasWatermark = IsTrialExpired };
            var job = new DitaLocalJob(jobOptions);
            DoExportJob("Export Guide to DITA", job);
        }

        private void GoToInfo()
        {
            _messenger.PublishInContext(new UINavigationMsg.GoToArticleMessage(UINavArticleTarget.Info));
        }

        private void OnExportChanged()
        {
            RefreshExportOptions();
        }

        private void OnExportOptionsChanged()
        {
            // ExportOptions is null during the first refresh in Initialize, so this returns early
            // there.
            if (ExportOptions == null) return;

            // Publishes the scale as a whole percentage: for example, 1.254 rounds to 1.25, times
            // 100 gives 125.
            SetValue(ValueExportOptionsScale, (int)(Math.Round(ExportOptions.ImageScale, 2) * 100.0));
        }

        /// <summary>
        /// Loads saved quality, scale and template name for the current document and format,
        /// falling back to Best, 1.0 and no template when there is no document or no saved entry
        /// for that format.
        /// </summary>
        private void RefreshExportOptions()
        {
            var imageQuality = ImageQuality.Best;
            var imageScale = 1.0d;

            string lastTemplateName = null;

            if (Document != null)
            {
                if (Document.ManualOriginalFilePath != null)
                {
                    ManualParameters manual = GetCurrentManualParams();
                    if (manual != null)
                    {
                        var export = manual.Export;
                        if (export.ContainsKey(ExportOption.ToString()))
                        {
                            var exportOption = export[ExportOption.ToString()];
                            imageQuality = exportOption.ImageQuality;
                            imageScale = exportOption.ImageScale;
                            lastTemplateName = exportOption.TemplateName;
                        }
                    }
                }
                else
                {
                    SingleParameters single = GetCurrentSingleParams();
                    if (single != null)
                    {
                        var export = single.Export;
                        if (export.ContainsKey(ExportOption.ToString()))
                        {
                            var exportOption = export[ExportOption.ToString()];
                            imageQuality = exportOption.ImageQuality;
                            imageScale = exportOption.ImageScale;
                            lastTemplateName = exportOption.TemplateName;
                        }
                    }
                }
            }

            // The loaded values are written into the existing ExportOptions object instead of
            // replacing it.
            if (ExportOptions != null)
            {
                ExportOptions.ImageQuality = imageQuality;
                ExportOptions.ImageScale = imageScale;
            }

            FreeFeaturesCountLabel = LicenseUIHelper.GetFreeFeaturesCountLabelText(_licenseService, true);

            // Exporting is allowed for any non-expired license, or for an expired trial while the
            // service still permits exports; this is set before RefreshTemplates, which can still
            // switch it off.
            SetValue(ValueExportAllow, !IsTrialExpired || _licenseService.CanExportPublish);

            RefreshTemplates(lastTemplateName);

            OnExportOptionsChanged();
        }

        /// <summary>
        /// Rebuilds the template list for the current format and reselects the template saved under
        /// lastTemplateName, falling back to the first template, or null when the list is empty.
        /// </summary>
        private void RefreshTemplates(string lastTemplateName = null)
        {
            var templates = GetAvailableTemplates();
            if (templates != null)
            {
                // Materialized once, because the OfType query is lazy and would otherwise be
                // enumerated by Select and again by later lookups.
                templates = templates.ToArray();
                ExportTemplates = new ObservableCollection<TemplateViewModel>(templates.Select(t => UITransformer.ToViewModel(t)));
                var template = ExportTemplates.FirstOrDefault(q => q.Name == lastTemplateName) ??
                               ExportTemplates.FirstOrDefault();
                ExportTemplate = template;
                if (ExportTemplates.Count == 0)
                {
                    // With no templates for the format, exporting is switched off whatever the
                    // license allows.
                    this.SetValue(ValueExportAllow, false);
                }
            }
            else
            {
                ExportTemplate = null;
                ExportTemplates = null;
            }
        }

        /// <summary>
        /// Runs on the background task started by DoExportJob and converts the bound article view
        /// model into the model the job manager receives.
        /// </summary>
        protected DocumentArticle GetDocument()
        {
            return UITransformer.ToModel(Document);
        }

        private void OnLicenseChanged(OnLicenseChangedMessage e)
        {
            // License messages may arrive on another thread, so the state update is marshalled to
            // the dispatcher thread before properties change.
            Dispatcher.Invoke(new Action(RefreshLicenseInfo));
        }

        private void OnFreeFeaturesInfoChanged(OnFreeFeaturesInfoChangedMessage e)
        {
            FreeFeaturesCountLabel = LicenseUIHelper.GetFreeFeaturesCountLabelText(_licenseService, true);
        }

        private void RefreshLicenseInfo()
        {
            LicenseState = _licenseService.State;
        }

        /// <summary>
        /// Sample data for the designer view: two placeholder templates with the first selected,
        /// and a scale of 0.9 published as 90 to match the percentage form.
        /// </summary>
        protected override void InitializeDesignTime()
        {
            ExportOption = ExportOption.Word;
            ExportTemplates = new ObservableCollection<TemplateViewModel>()
            {
                new TemplateViewModel(Guid.NewGuid(), "Basic", @"C:\temp\preview.png"),
                new TemplateViewModel(Guid.NewGuid(), "Modern", @"C:\temp\preview.png")
            };
            ExportTemplate = ExportTemplates[0];
            ExportOptions = new ExportOptionsModel
            {
                ImageQuality = ImageQuality.Average,
                ImageScale = 0.9d,
            };
            SetValue(ValueExportOptionsScale, 90);
            FreeFeaturesCountLabel = "Trial is over. You have only 3 guides to publish left";
        }
    }
}
