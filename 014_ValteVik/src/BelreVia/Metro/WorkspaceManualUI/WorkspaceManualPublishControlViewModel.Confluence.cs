/*
 * Publishes a manual to a Confluence page chosen by the user, as one partial of the publish view
 * model. InitializeConfluence resolves the provider factory, registers the browse and publish
 * commands, and creates empty ConfluenceOptions. The browse dialog stores the chosen page in
 * ConfluenceOptions.SelectedPage. DoPublishConfluence then looks up the selected account in the
 * workspace, builds job properties from that account, the template and the page, and hands the job
 * to DoPublishJob.
 */
using System;
using System.Linq;
using Se7enRedLines.UI.MVVM;
using BelreVia.Metro.Dialogs.Confluence;
using BelreVia.Metro.Models;
using static BelreVia.Metro.Models.FileMenuPublishing;
using SOLVARIO.Common;
using SOLVARIO.Common.Data;
using SOLVARIO.Common.Data.Template;
using SOLVARIO.Outputs.Job;
using SOLVARIO.Outputs.Remote.Confluence;
using Se7enRedLines;

namespace BelreVia.Metro.WorkspaceManualUI
{
	public partial class WorkspaceManualPublishControlViewModel : UserControlViewModel
	{
		#region Confluence

		private Confluence _confluenceOptions;

		public Confluence ConfluenceOptions
		{
			get { return _confluenceOptions; }
			set { Set(() => ConfluenceOptions, ref _confluenceOptions, value); }
		}

		#endregion

		// ---------------------------------------------

		#region Commands

		private const string CommandConflueceBrowse = "confluence.browse";
		private const string CommandPublishConfluence = "publish.confluence";

		#endregion

		// ---------------------------------------------

		private IConfluenceProviderFactory _confluenceProviderFactory;

		/// <summary>
		/// Must run before either command fires, because both handlers use the resolved factory and
		/// ConfluenceOptions.
		/// </summary>
		protected void InitializeConfluence()
		{
			// Resolve dependencies.
			var ioc = PDRuntimeContext.Current.IoC;
			_confluenceProviderFactory = ioc.Resolve<IConfluenceProviderFactory>();

			// Register commands for Confluence.
			this.AddCommand(CommandConflueceBrowse, this.DoConfluenceBrowse);
			this.AddCommand(CommandPublishConfluence, this.DoPublishConfluence);

			// Initialize options for Confluence publish.
			ConfluenceOptions = new Confluence();		
		}

		protected void DoPublishConfluence()
		{
			try
			{
				var confOpts = ConfluenceOptions;
				// First throws if no workspace account has the selected Id, and the cast throws if
				// that account is not a ConfluenceAccount. Either exception goes to the catch
				// below.
				var account = (ConfluenceAccount) CoreGlobal.Workspace.Accounts.First(a => a.Id == confOpts.SelectedAccount.Id);
				var outputOptions = new OutputDocumentOptions
				{
					ImageQuality = ExportOptions.ImageQuality,
					ImageScale = Math.Round(ExportOptions.ImageScale, 2),
				};
				// The 'as' gives null when the current template is not an IConfluenceTemplate.
				var props = new ConfluenceJobProperties(account, GetCurrentTemplate() as IConfluenceTemplate, confOpts.SelectedPage)
				{
					OutputOptions = outputOptions,
					HasWatermark = IsTrialExpired,
				};
				var job = new ConfluenceJob(_confluenceProviderFactory, props);
				DoPublishJob("Publish Manual to Confluence", job);
			}
			catch (Exception ex)
			{
				// Logs the exception before showing a generic message, so the details are kept
				// only in the log.
				PDLog.Error(ex);
				SOLVARIO.Core.UI.PDMessageBox.Error("Error", "Unknown error occurred.");
			}
		}

		private void DoConfluenceBrowse()
		{
			var confOpts = ConfluenceOptions;
			var account = CoreGlobal.Workspace.Accounts.First(a => a.Id == confOpts.SelectedAccount.Id);
			// Open Confluence Browser.
			var browser = new ConfluenceBrowseDialog();
			// Only ConfluencePage items pass the selection check. The selection callback casts the
			// item with 'as', so an item of another type reaches OnConfluencePageSelected as null.
			var context = new ConfluenceBrowseDialogContext(account as ConfluenceAccount, CheckPageSelection, item => OnConfluencePageSelected(item as ConfluencePage))
			{
				Title = "Please select page for uploader",
				Selected = confOpts.SelectedPage,
			};
			browser.ShowDialog(context);
		}

		private bool CheckPageSelection(ConfluenceItem selected)
		{
			return selected is ConfluencePage;
		}

		/// <summary>
		/// Stores the page and re-runs CheckCanBePublish. Returning true accepts the selection.
		/// </summary>
		private bool OnConfluencePageSelected(ConfluencePage page)
		{
			ConfluenceOptions.SelectedPage = page;
			CheckCanBePublish();
			return true;
		}

		/// <summary>
		/// Calls to this method are removed from builds where DEBUG is not defined. Accounts[0]
		/// needs at least one account.
		/// </summary>
		[System.Diagnostics.Conditional("DEBUG")]
		private void InitializeConfluenceDesignTime()
		{
			ConfluenceOptions = new Confluence
			{
				SelectedPage = new ConfluencePage("Resource name", new ConfluenceSpace("", "Space 1", new Uri("http://example.com"))),
				SelectedAccount = Accounts[0],
			};
		}

	}
}
