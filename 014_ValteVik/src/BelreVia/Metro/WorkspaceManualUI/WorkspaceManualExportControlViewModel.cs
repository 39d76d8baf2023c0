/*
 * Drives exporting one manual to Word, DITA, images, XML, HTML or PDF. Choosing a format refreshes
 * the template list from the workspace and restores image options and template saved for that
 * manual and format, keyed by the manual's original file path and the format name. An export asks
 * for a target, builds a format-specific job and hands it to DoExportJob. DoExportJob saves the
 * options, reopens the manual in the background, queues the job and shows its progress dialog.
 * License messages keep the trial state and free-feature label current, which in turn set
 * watermarking and whether export is allowed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SOLVARIO.Common;
using static SOLVARIO.Common.AppMessages;
using static SOLVARIO.Common.CoreGlobal;
using SOLVARIO.Common.Data;
using SOLVARIO.Common.Data.Template;
using SOLVARIO.Common.FileSystem;
using SOLVARIO.Common.Job;
using SOLVARIO.Core.Services;
using SOLVARIO.Core.UI;
using SOLVARIO.Outputs;
using SOLVARIO.Outputs.Job;
using SOLVARIO.Outputs.Local.Dita;
using SOLVARIO.Outputs.Local.Html;
using SOLVARIO.Outputs.Local.Image;
using SOLVARIO.Outputs.Local.Pdf;
using SOLVARIO.Outputs.Local.Word;
using SOLVARIO.Outputs.Local.Xml;
using SOLVARIO.UI.Data;
using BelreVia.Metro.Dialogs.Export;
using BelreVia.Metro.Models;
using Se7enRedLines.UI.MVVM;
using Microsoft.Win32;
using GalaSoft.MvvmLight.Messaging;
using OutputJob = SOLVARIO.Common.Job.OutputJob;

namespace BelreVia.Metro.WorkspaceManualUI
{
  public class WorkspaceManualExportControlViewModel : UserControlViewModel
  {
    private ManualViewModel _manual;
    private ExportOption _exportOption;
    private ObservableCollection<TemplateViewModel> _exportTemplates;
    private TemplateViewModel _exportTemplate;
    private ExportOptionsModel _exportOptions;
    private bool _preparingToExport;
    private string _freeFeaturesCountLabel;
    private LicenseState _licenseState;

    private const string ValueExportOptionsScale = "export.options.scale";
    private const string ValueExportAllow = "export.allow";

    private const string EventExportChanged = "export.changed";
    private const string EventExportOptionsChanged = "export.options.changed";

    private const string CommandExport = "export";
    private const string CommandGoToInfo = "goto.info";

    private OutputJobPackage _lastExportedPackage;
    private ExportResult _lastExportResult;
    private SOLVARIO.Common.Job.IJobManager _jobManager;
    private IMessenger _messenger;
    private ILicenseService _licenseService;

    public ManualViewModel Manual
    {
      get { return _manual; }
      set
      {
        // Set returns true only when the value actually changed, so reassigning the same manual
        // does not reload its saved options.
        if (Set(() => Manual, ref _manual, value) && !IsInDesignMode)
        {
          OnManualChanged();
        }
      }
    }

    public ExportOption ExportOption
    {
      get { return _exportOption; }
      set
      {
        // Switching format reloads the templates and saved options for that format.
        if (Set(() => ExportOption, ref _exportOption, value))
        {
          OnExportChanged();
        }
      }
    }

    public ObservableCollection<TemplateViewModel> ExportTemplates
    {
      get { return _exportTemplates; }
      protected set { Set(() => ExportTemplates, ref _exportTemplates, value); }
    }

    public TemplateViewModel ExportTemplate
    {
      get { return _exportTemplate; }
      set { Set(() => ExportTemplate, ref _exportTemplate, value); }
    }

    public ExportOptionsModel ExportOptions
    {
      get { return _exportOptions; }
      set { Set(() => ExportOptions, ref _exportOptions, value); }
    }

    public bool PreparingToExport
    {
      get { return _preparingToExport; }
      set { Set(() => PreparingToExport, ref _preparingToExport, value); }
    }

    public string FreeFeaturesCountLabel
    {
      get { return _freeFeaturesCountLabel; }
      set { Set(() => FreeFeaturesCountLabel, ref _freeFeaturesCountLabel, value); }
    }

    public LicenseState LicenseState
    {
      get { return _licenseState; }
      set
      {
        // IsTrialExpired is derived from this value, so its change is raised here as well.
        if (Set(() => LicenseState, ref _licenseState, value))
        {
          RaisePropertyChanged(() => IsTrialExpired);
        }
      }
    }

    public bool IsTrialExpired => LicenseState == LicenseState.TrialExpired;

    protected override void Initialize()
    {
      // Services must be resolved before the first ExportOption assignment, because the refresh it
      // can trigger reads the license service.
      var ioc = PDRuntimeContext.Current.IoC;
      _messenger = ioc.Resolve<IMessenger>();
      _jobManager = ioc.Resolve<SOLVARIO.Common.Job.IJobManager>();
      _licenseService = ioc.Resolve<ILicenseService>();

      _messenger.Subscribe<OnLicenseChangedMessage>(this, OnLicenseChanged);
      _messenger.Subscribe<OnFreeFeaturesInfoChangedMessage>(this, OnFreeFeaturesInfoChanged);

      // If Word was already the value, Set reports no change and no refresh runs here; the
      // explicit OnExportChanged call below covers that case.
      ExportOption = ExportOption.Word;
      ExportTemplates = new ObservableCollection<TemplateViewModel>();
      ExportOptions = new ExportOptionsModel
      {
        ImageQuality = ImageQuality.Best,
        ImageScale = 1,
      };

      // Publishes the initial scale of 1 as the percent value 100.
      OnExportOptionsChanged();

      AddEvent(EventExportChanged, OnExportChanged);
      AddEvent(EventExportOptionsChanged, OnExportOptionsChanged);

      AddCommand(CommandExport, DoExport);
      AddCommand(CommandGoToInfo, GoToInfo);

      // Runs the first template and option refresh after the options object exists, so the loaded
      // values have somewhere to go.
      OnExportChanged();

      RefreshLicenseInfo();
    }

    private void OnManualChanged()
    {
      RefreshExportOptions();
    }

    private void DoExport()
    {
      switch (ExportOption)
      {
        case ExportOption.Word:
          DoExportWord();
          break;
        case ExportOption.Dita:
          DoExportDita();
          break;
        case ExportOption.Image:
          DoExportImagesAsk();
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

    private bool OpenSaveFileDialog(string name, string defaultExt, string filter, out string fileName)
    {
      var dlg = new SaveFileDialog
      {
        DefaultExt = defaultExt,
        Filter = filter,
      };

      // NOTE: start name
      dlg.FileName = string.IsNullOrEmpty(name)
        ? PdFileHelper.GetRandomUserFriendlyFileName(dlg.DefaultExt)
        : PdFileHelper.GetValidFileName(name, dlg.DefaultExt);

      // ShowDialog returns a nullable bool, so both false and null count as cancelled.
      if (dlg.ShowDialog(PDRuntimeContext.Current.Window) != true)
      {
        fileName = null;
        return false;
      }
      fileName = dlg.FileName;
      return true;
    }

    private void DoExportXml()
    {
      DoExportXml(".xml", "XML|*.xml");
    }

    private void DoExportXml(string defaultExt, string filter)
    {
      // get filename
      string fileName;
      // The manual's title seeds the file name; an empty title gives a random readable name
      // instead.
      if (!OpenSaveFileDialog(Manual.Title, defaultExt, filter, out fileName))
      {
        return;
      }

      // get template
      var selectedTemplate = (IXmlTemplate)GetCurrentTemplate();

      // output options
      var outputOptions = new OutputDocumentOptions
      {
        ImageQuality = ExportOptions.ImageQuality,
        ImageScale = Math.Round(ExportOptions.ImageScale, 2)
      };

      // local job
      var jobProperties = new XmlJobProperties(selectedTemplate, fileName) { OutputOptions = outputOptions, HasWatermark = IsTrialExpired };
      var job = new XmlLocalJob(jobProperties);

      DoExportJob("Export Manual to XML", job);
    }

    private void DoExportHtml()
    {
      // get filename
      string fileName;
      if (!OpenSaveFileDialog(Manual.Title, ".html", "HTML|*.html", out fileName))
      {
        return;
      }

      // get template
      var selectedTemplate = GetCurrentTemplate();

      // output options
      var outputOptions = new OutputDocumentOptions
      {
        ImageQuality = ExportOptions.ImageQuality,
        ImageScale = Math.Round(ExportOptions.ImageScale, 2)
      };

      // local job
      var jobProperties = new HtmlLocalJobOptions((IHtmlTemplate)selectedTemplate, fileName) { OutputOptions = outputOptions, HasWatermark = IsTrialExpired };
      var job = new HtmlLocalJob(jobProperties);

      DoExportJob("Export Manual to HTML", job);
    }

    private void DoExportPdf()
    {
      // get filename
      string fileName;
      if (!OpenSaveFileDialog(Manual.Title, ".pdf", "PDF|*.pdf", out fileName))
      {
        return;
      }

      // get template
      var selectedTemplate = GetCurrentTemplate();

      // output options
      var outputOptions = new OutputDocumentOptions
      {
        ImageQuality = ExportOptions.ImageQuality,
        ImageScale = Math.Round(ExportOptions.ImageScale, 2)
      };

      // local job
      var jobProperties = new PdfJobProperties((IPdfTemplate)selectedTemplate, fileName) { OutputOptions = outputOptions, IncludeSlidesInToC = false, HasWatermark = IsTrialExpired };
      var job = new PdfLocalJob(jobProperties);

      DoExportJob("Export Manual to PDF", job);
    }

    /// <summary>
    /// Return currently selected template.
    /// </summary>
    /// <returns></returns>
    private ITemplate GetCurrentTemplate()
    {
      // Image export has no templates, so it yields null here.
      var available = GetAvailableTemplates();
      if (available == null)
      {
        return null;
      }

      var templateModel = ExportTemplate;
      // The template is matched by Id among those of the current format; First needs such a match
      // to exist.
      return available.First(t => t.Id == templateModel.Id);
    }

    protected void DoExportJob(string title, OutputJob job)
    {
      PreparingToExport = true;
      // The chosen template and image options are stored for this manual and format before the job
      // starts.
      SaveExportOptions();

      const string eventName = "desktop_app_export_manual";
      var properties = new Segment.Model.Properties();
      properties.Add("type", title);
      // Each export sends an analytics event tagged with the job's title.
      ValteVikAnalytics.Track(eventName, properties);

      // The manual is reopened from its original file on a worker thread, and the continuation
      // runs on the captured UI context so the dialog and property changes happen on the UI
      // thread; a failed open is reported and no job is queued.
      Task.Factory.StartNew(() => PdFile.Open<DocumentManual>(Manual.OriginalFilePath))
        .ContinueWith(t =>
            {
              PreparingToExport = false;
              if (t.IsFaulted)
              {
                PDMessageBox.Error("ValteVik", t.Exception.GetBaseException().Message);
                return;
              }
              // ShowDialog is modal, so the job state checked below is the state it had when the
              // dialog closed.
              var dlg = new ExportJobDialog(title, job);
              _jobManager.AddToQueue(job, t.Result);
              dlg.ShowDialog();

              //Artcile limits
              if (job.JobState == JobState.Completed && IsTrialExpired)
              {
                _licenseService.DecrementExportPublishCount();
                RefreshExportOptions();
              }
            },
          TaskScheduler.FromCurrentSynchronizationContext());
    }

    private void SaveExportOptions()
    {
      var manualParams = GetCurrentManualParams();
      var template = GetCurrentTemplate();
      // The entry is keyed by the format name, so each format keeps its own settings; image export
      // stores a null template name.
      manualParams.Export[ExportOption.ToString()] = new ExportParameters(template != null ? template.Name : null, ExportOptions.ImageQuality, ExportOptions.ImageScale);
    }

    private ManualParameters GetCurrentManualParams()
    {
      // get export options
      if (Manual == null)
      {
        return null;
      }

      // An empty parameter entry is created for a manual seen for the first time, so the caller
      // can always write into it.
      var manualParams = CoreGlobal.AppData.Options.Editor.ManualParameters;
      if (!manualParams.ContainsKey(Manual.OriginalFilePath))
      {
        manualParams[Manual.OriginalFilePath] = new ManualParameters();
      }
      return manualParams[Manual.OriginalFilePath];
    }

    private void DoExportImagesAsk()
    {
      // directory picker
      var diag = new System.Windows.Forms.FolderBrowserDialog();
      if (diag.ShowDialog() != System.Windows.Forms.DialogResult.OK)
      {
        return;
      }

      string outputPath = diag.SelectedPath;
      // A folder that does not exist is created and exported to without asking.
      if (!Directory.Exists(outputPath))
      {
        Directory.CreateDirectory(outputPath);
        DoExportImages(outputPath);
        return;
      }

      // A non-empty folder needs a Yes answer from the user, given through the callback, before
      // files are written.
      if (Directory.EnumerateFileSystemEntries(outputPath).Any())
      {
        PDMessageBox.Ask("ValteVik", "Directory is not empty. Files would be overwritten. Do you want to continue?", result =>
        {
          if (result == MessageBoxResult.Yes)
          {
            DoExportImages(outputPath);
          }
        });
      }
      else
      {
        DoExportImages(outputPath);
      }
    }

    private void DoExportImages(string outputPath)
    {
      // output options
      var outputOptions = new OutputDocumentOptions
      {
        ImageQuality = ExportOptions.ImageQuality,
        ImageScale = Math.Round(ExportOptions.ImageScale, 2)
      };

      // local job
      var jobProperties = new ImageJobProperties(outputPath, "") { OutputOptions = outputOptions, HasWatermark = IsTrialExpired };
      var job = new ImageLocalJob(jobProperties);

      DoExportJob("Export Manual as Images", job);
    }

    private void DoExportWord()
    {
      // get filename
      string fileName;
      if (!OpenSaveFileDialog(Manual.Title, ".docx", "Word 2007-2013|*.docx", out fileName))
      {
        return;
      }

      // get template
      var selectedTemplate = GetCurrentTemplate();

      // output options
      var outputOptions = new OutputDocumentOptions
      {
        ImageQuality = ExportOptions.ImageQuality,
        ImageScale = Math.Round(ExportOptions.ImageScale, 2)
      };

      // local job
      var jobProperties = new WordJobProperties((IWordTemplate)selectedTemplate, fileName) { OutputOptions = outputOptions, HasWatermark = IsTrialExpired };
      var job = new WordLocalJob(jobProperties);

      DoExportJob("Export Manual to Word", job);
    }

    /// <summary>
    /// Follows the same steps as the other single-file exports, with the DITA extension and filter.
    /// </summary>
    private void DoExportDita()
    {
      const string extension = ".dita";
      const string filter = "DITA|*.dita";

      // get filename
      string fileName;
      if (!OpenSaveFileDialog(Manual.Title, extension, filter, out fileName))
      {
        return;
      }

      // get template
      var selectedTemplate = (IDitaTemplate)GetCurrentTemplate();

      // output options
      var outputOptions = new OutputDocumentOptions
      {
        ImageQuality = ExportOptions.ImageQuality,
        ImageScale = Math.Round(ExportOptions.ImageScale, 2)
      };

      // local job
      var jobProperties = new DitaJobProperties(selectedTemplate, fileName) { OutputOptions = outputOptions, HasWatermark = IsTrialExpired };
      var job = new DitaLocalJob(jobProperties);

      DoExportJob("Export as DITA", job);
    }

    private void GoToInfo()
    {
      _messenger.PublishInContext(new UINavigationMsg.GoToManualMessage(UINavManualTarget.Info));
    }

    private void OnExportChanged()
    {
      // Refresh export options
      RefreshExportOptions();
    }

    private void OnExportOptionsChanged()
    {
      if (ExportOptions == null)
      {
        return;
      }

      // The scale is stored as a whole percent, for example 0.904 rounds to 0.9 and is stored as
      // 90.
      this.SetValue(ValueExportOptionsScale, (int)(Math.Round(ExportOptions.ImageScale, 2) * 100));
    }

    /// <summary>
    /// Starts from Best quality, scale 1 and no template name, and replaces them with the values
    /// saved for this manual and format if present. The allow flag is set from the license before
    /// RefreshTemplates, which may then force it off when no template exists.
    /// OnExportOptionsChanged runs last so the stored percent matches the restored scale.
    /// </summary>
    internal void RefreshExportOptions()
    {
      var imageQuality = ImageQuality.Best;
      double imageScale = 1;
      string templateName = null;
      var manualParams = GetCurrentManualParams();
      if (manualParams != null)
      {
        if (manualParams.Export.ContainsKey(ExportOption.ToString()))
        {
          var exportParameters = manualParams.Export[ExportOption.ToString()];
          imageQuality = exportParameters.ImageQuality;
          imageScale = exportParameters.ImageScale;
          templateName = exportParameters.TemplateName;
        }
      }

      if (ExportOptions != null)
      {
        ExportOptions.ImageQuality = imageQuality;
        ExportOptions.ImageScale = imageScale;
      }

      FreeFeaturesCountLabel = LicenseUIHelper.GetFreeFeaturesCountLabelText(_licenseService, true);
      this.SetValue(ValueExportAllow, _licenseService.CanExportPublish);

      RefreshTemplates(templateName);

      OnExportOptionsChanged();
    }

    private void RefreshTemplates(string lastTemplateName = null)
    {
      var available = GetAvailableTemplates();

      if (available != null)
      {
        ExportTemplates = new ObservableCollection<TemplateViewModel>(available.Select(t => t.ToViewModel()));

        // The saved template name wins when it is still present; otherwise the first template is
        // taken, or null when the list is empty.
        var template = ExportTemplates.FirstOrDefault(q => q.Name == lastTemplateName) ?? ExportTemplates.FirstOrDefault();
        ExportTemplate = template;

        // With no template for this format, export is disabled.
        if (ExportTemplates.Count == 0)
        {
          this.SetValue(ValueExportAllow, false);
        }
      }
      else
      {
        // Image export has no template list, so both the selection and the list are cleared.
        ExportTemplate = null;
        ExportTemplates = null;
      }
    }

    private IEnumerable<ITemplate> GetAvailableTemplates()
    {
      // Workspace templates are filtered by the template type that matches the current format.
      IEnumerable<ITemplate> available;
      switch (ExportOption)
      {
        case ExportOption.Word:
          available = CoreGlobal.Workspace.Templates.OfType<WordManualTemplate>();
          break;

        case ExportOption.Xml:
          available = CoreGlobal.Workspace.Templates.OfType<XmlManualTemplate>();
          break;

        case ExportOption.Html:
          available = CoreGlobal.Workspace.Templates.OfType<HtmlManualTemplate>();
          break;

        case ExportOption.Dita:
          available = CoreGlobal.Workspace.Templates.OfType<DitaManualTemplate>();
          break;

        case ExportOption.Pdf:
          available = CoreGlobal.Workspace.Templates.OfType<PdfManualTemplate>();
          break;

        case ExportOption.Image:
          available = null;
          break;
        default:
          // Any format not listed here throws.
          throw new NotSupportedException("Unsupported export options " + ExportOption);
      }
      return available;
    }

    private void OnLicenseChanged(OnLicenseChangedMessage e)
    {
      // License messages may arrive off the UI thread, so the state update is marshalled through
      // the Dispatcher and waited on.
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

    protected override void InitializeDesignTime()
    {
      // Sample data for the designer; the stored 90 matches the 0.90 scale as a percent.
      ExportOption = ExportOption.Word;
      ExportTemplates = new ObservableCollection<TemplateViewModel>
      {
        new TemplateViewModel(Guid.NewGuid(), "Basic", @"C:\Users\Sample\Pictures\preview.png"),
        new TemplateViewModel(Guid.NewGuid(), "Modern", @"C:\Users\Sample\Pictures\preview.png")
      };
      ExportTemplate = ExportTemplates[0];
      ExportOptions = new ExportOptionsModel()
      {
        ImageQuality = ImageQuality.High,
        ImageScale = 0.90,
      };

      this.SetValue(ValueExportOptionsScale, 90);

      Manual = new ManualViewModel("Manual Title", "Default Description", "Anonimous", DateTime.Now, string.Empty);

      FreeFeaturesCountLabel = "You have only 3 articles to publish left";
    }
  }
}
