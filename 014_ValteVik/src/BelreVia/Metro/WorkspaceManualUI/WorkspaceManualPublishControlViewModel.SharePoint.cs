/*
 * Publishes a manual as a file uploaded to a SharePoint folder, as one partial of the publish view
 * model. The user picks a folder and file name in a browse dialog. The view model then builds
 * SelectedPath from the folder path and the name, adding an extension that matches the template
 * type. A static field carries the destination, path and file name over to the next view model
 * that runs InitializeSharePoint. A PropertyChanged handler rewrites the path's extension when the
 * export template changes.
 */
using System;
using System.IO;
using System.Linq;
using Se7enRedLines.UI.MVVM;
using BelreVia.Metro.Dialogs.SharePoint;
using static BelreVia.Metro.Models.FileMenuPublishing;
using SOLVARIO.Common;
using SOLVARIO.Common.Data;
using SOLVARIO.Common.Data.Template;
using SOLVARIO.Core.UI;
using SOLVARIO.Outputs.Job;
using SOLVARIO.Outputs.Remote.SharePoint;

namespace BelreVia.Metro.WorkspaceManualUI
{
	public partial class WorkspaceManualPublishControlViewModel : UserControlViewModel
	{
		#region SharePoint

		private SharePoint _sharePointOptions;
		private string _sharePointWarning;

		public SharePoint SharePointOptions
		{
			get { return _sharePointOptions; }
			set { Set(() => SharePointOptions, ref _sharePointOptions, value); }
		}

		public string SharePointWarning
		{
			get { return _sharePointWarning; }
			set { Set(() => SharePointWarning, ref _sharePointWarning, value); }
		}

		#endregion

		/// <summary>
		/// Static, so it is shared by every instance. Each InitializeSharePoint copies from it and
		/// then replaces it with its own options object.
		/// </summary>
		private static SharePoint _prevSharePointOptions;

		protected void InitializeSharePoint()
		{
			// Initialize options for SharePoint publish (if necessary).
			_sharePointOptions = new SharePoint();
			// On the first initialization in the process there is nothing to copy, so the options
			// start empty.
			if (_prevSharePointOptions != null)
			{
				// Make options persistent.
				_sharePointOptions.SelectedDest = _prevSharePointOptions.SelectedDest;
				_sharePointOptions.SelectedPath = _prevSharePointOptions.SelectedPath;
				_sharePointOptions.FileName = _prevSharePointOptions.FileName;
			}
			_prevSharePointOptions = _sharePointOptions;

			// Register commands for SharePoint.
			this.AddCommand(CommandPublishSharePoint, this.DoPublishSharePoint);
			this.AddCommand(CommandSharePointBrowse, this.DoSharePointBrowse);	

			// Reacts only to a property named ExportTemplate. An empty path is left alone. PDF
			// templates get .pdf, HTML templates get .aspx, and any other template gets .docx; for
			// example, "Root\Folder1\Manual.docx" becomes "Root\Folder1\Manual.pdf".
			this.PropertyChanged += (sender, args) =>
				{
					if (args.PropertyName == "ExportTemplate")
					{
						// Update path extension accordingly to output type.
						if (!string.IsNullOrEmpty(SharePointOptions.SelectedPath))
						{
							var template = GetCurrentTemplate();
							var ext = "docx";
							if (template is IPdfTemplate)
							{
								ext = "pdf";
							}
							else if (template is IHtmlTemplate)
							{
								ext = "aspx";
							}
							SharePointOptions.SelectedPath = Path.ChangeExtension(SharePointOptions.SelectedPath, ext);
						}
					}
				};
		}

		/// <summary>
		/// These are public instance fields, not constants. InitializeSharePoint reads them when it
		/// registers the commands.
		/// </summary>
		public string CommandPublishSharePoint = "publish.sharepoint";
		public string CommandSharePointBrowse = "sharepoint.browse";

		protected void DoPublishSharePoint()
		{
			try
			{
				var confOpts = SharePointOptions;
				// The account comes from GetCurrentAccountId, not SelectedAccount. With 'as', an
				// account of another type gives null instead of throwing.
				var account = CoreGlobal.Workspace.Accounts.First(a => a.Id == GetCurrentAccountId()) as SharePointAccount;
				var template = GetCurrentTemplate();
				var config = new SharePointUploadJobConfig(confOpts.SelectedPath, account, template, confOpts.SelectedDest, confOpts.FileName);
				config.OutputOptions.ImageQuality = ExportOptions.ImageQuality;
				// Unlike the other targets, the scale is not rounded to two decimals here.
				config.OutputOptions.ImageScale = ExportOptions.ImageScale;
				config.HasWatermark = IsTrialExpired;
				var job = new SharePointUploadJob(config);
				DoPublishJob("Publish Test Case to SharePoint", job);
			}
			catch (Exception)
			{
				PDMessageBox.Error("Error", "Unknown error occurred.");
			}
		}

		private void DoSharePointBrowse()
		{
			var options = SharePointOptions;

			// An empty file name falls back to the manual title, escaped for SharePoint. This
			// needs Manual to be set.
			string fileName = options.FileName;
			if (string.IsNullOrEmpty(fileName))
			{
				fileName = Manual.Title.EscapePathForSharePoint();
			}

			var account = CoreGlobal.Workspace.Accounts.First(a => a.Id == options.SelectedAccount.Id);
			var browser = new SharePointBrowseDialog();
			// The dialog passes the item together with the typed file name, and both checks
			// re-escape that name.
			var context = new SharePointBrowseDialogContext((SharePointAccount) account, CheckResourceSelection, (item, fileNameNew) => OnResourceSelected(item as SharePointContainer, fileNameNew))
			{
				Title = "Please choose folder:",
				OnlyFolder = false,
				FileName = fileName,
				Selected = options.SelectedDest
			};
			browser.ShowDialog(context);
		}

		/// <summary>
		/// Accepts only containers whose escaped file name is not blank.
		/// </summary>
		private bool CheckResourceSelection(SharePointItem item, string fileName)
		{
			var fileNameNew = fileName.EscapePathForSharePoint();
			return item is SharePointContainer && !string.IsNullOrWhiteSpace(fileNameNew);
		}

		/// <summary>
		/// FileName stores the escaped name as typed. An extension is added only to the path, and
		/// only when the name has none. For example, folder "Root\Folder1", name "Report" and a PDF
		/// template give "Root\Folder1\Report.pdf", while "Report.txt" is kept as it is.
		/// </summary>
		private bool OnResourceSelected(SharePointContainer resource, string fileName)
		{
			var options = SharePointOptions;

			fileName = fileName.EscapePathForSharePoint();
			// A null resource or a name that is blank after escaping rejects the selection and
			// changes nothing.
			if (resource == null || string.IsNullOrWhiteSpace(fileName))
			{
				return false;
			}
			var template = GetCurrentTemplate();
			options.SelectedDest = resource;
			options.FileName = fileName;
			var fileNameNew = fileName;
			if (!Path.HasExtension(fileName))
			{
				// Change extension upon file output type.
				var ext = "docx";
				if (template is IPdfTemplate)
				{
					ext = "pdf";
				}
				else if (template is IHtmlTemplate)
				{
					ext = "aspx";
				}
				fileNameNew = Path.ChangeExtension(fileName, ext);
			}

			options.SelectedPath = string.Format("{0}\\{1}", resource.Path, fileNameNew);
			CheckCanBePublish();
			return true;
		}

		/// <summary>
		/// Calls are removed where DEBUG is not defined. This sets sample destination and path
		/// values.
		/// </summary>
		[System.Diagnostics.Conditional("DEBUG")]
		protected void InitializeSharePointDesignTime()
		{
			SharePointOptions = new SharePoint
				{
					FileName = "temp_file.docx",
					SelectedDest = new SharePointContainer("Folder1", new SharePointContainer("Root", null)),
					SelectedPath = "\\\\some\\path\\to\\New Document"
				};
		}
	}
}
