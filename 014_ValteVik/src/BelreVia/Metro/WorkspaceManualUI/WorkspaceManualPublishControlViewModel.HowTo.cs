/*
 * Publishes a manual to a Professional-How-To blog post through the WordPress publishing pipeline,
 * as one partial of the publish view model. InitializeHowTo resolves an IHowToProviderFactory and
 * registers the browse and publish commands. The browse dialog stores the chosen post in
 * HowToOptions.SelectedPost. Publishing converts the HowTo account to a WordPress account and runs
 * a WordPressJob.
 */
using System;
using System.Linq;
using Se7enRedLines.UI.MVVM;
using BelreVia.Metro.Dialogs.HowTo;
using static BelreVia.Metro.Models.FileMenuPublishing;
using SOLVARIO.Common;
using SOLVARIO.Common.Data;
using SOLVARIO.Common.Data.Template;
using SOLVARIO.Outputs.Job;
using SOLVARIO.Outputs.Remote.Wordpress;
using SOLVARIO.Outputs.Remote.Wordpress.Models;
using SOLVARIO.Outputs.Remote.HowTo;

namespace BelreVia.Metro.WorkspaceManualUI
{
	public partial class WorkspaceManualPublishControlViewModel : UserControlViewModel
	{
		#region HowTo

		private HowTo _howToOptions;

		public HowTo HowToOptions
		{
			get { return _howToOptions; }
			set { Set(() => HowToOptions, ref _howToOptions, value); }
		}

		#endregion

		// ---------------------------------------------

		#region Commands

		private const string CommandHowToBrowse = "howto.folder.browse";
		private const string CommandPublishHowTo = "publish.howto";

		#endregion

		// ---------------------------------------------

		private IHowToProviderFactory _howToProviderFactory;

		protected void InitializeHowTo()
		{
			var ioc = PDRuntimeContext.Current.IoC;
			_howToProviderFactory = ioc.Resolve<IHowToProviderFactory>();

			// Register commands for HowTo.
			this.AddCommand(CommandHowToBrowse, this.DoHowToBrowse);
			this.AddCommand(CommandPublishHowTo, this.DoPublishHowTo);

			// Initialize options for HowTo publish.
			HowToOptions = new HowTo();
		}

		protected void DoPublishHowTo()
		{
			try
			{
				var confOpts = HowToOptions;
				// Throws if no account has the selected Id or if that account is not a
				// HowToAccount; the catch below shows a generic message.
				var account = (HowToAccount) CoreGlobal.Workspace.Accounts.First(a => a.Id == confOpts.SelectedAccount.Id);
				var outputOptions = new OutputDocumentOptions
				{
					ImageQuality = ExportOptions.ImageQuality,
					ImageScale = Math.Round(ExportOptions.ImageScale, 2),
				};
				// Reuses the WordPress job types. The template must be an IWordPressTemplate, or
				// the 'as' passes null.
				var props = new WordPressJobProperties(account.ToWordpressAccount(), GetCurrentTemplate() as IWordPressTemplate, confOpts.SelectedPost)
				{
					OutputOptions = outputOptions,
					HasWatermark = false,
				};
				// The HowTo factory is cast to IWordPressProviderFactory. If the resolved instance
				// does not implement it, the cast throws and the catch shows a generic message.
				var job = new WordPressJob((IWordPressProviderFactory)_howToProviderFactory, props);
				DoPublishJob("Publish Manual to Professional-How-To", job);
			}
			catch (Exception)
			{
				SOLVARIO.Core.UI.PDMessageBox.Error("Error", "Unknown error occurred.");
			}
		}

		/// <summary>
		/// Runs outside any try block, so a missing or mismatched account throws to the command's
		/// caller.
		/// </summary>
		protected void DoHowToBrowse()
		{
			var options = HowToOptions;

			var account = (HowToAccount) CoreGlobal.Workspace.Accounts.First(a => a.Id == options.SelectedAccount.Id);
			var browser = new HowToBrowseDialog();
			var context = new HowToBrowseDialogContext(account, CheckHowToBlogPostSelection, OnHowToBlogPostSelected)
			{
				Title = "Please choose a blog post",
				Selected = options.SelectedPost,
			};
			browser.ShowDialog(context);
		}

		/// <summary>
		/// Accepts every post, so the dialog applies no filter.
		/// </summary>
		private bool CheckHowToBlogPostSelection(Post post)
		{
			return true;
		}

		/// <summary>
		/// Stores the chosen post and re-runs CheckCanBePublish. Returning true accepts the
		/// selection.
		/// </summary>
		protected bool OnHowToBlogPostSelected(Post blogPost)
		{
			HowToOptions.SelectedPost = blogPost;
			CheckCanBePublish();
			return true;
		}

		/// <summary>
		/// Calls are removed where DEBUG is not defined. Accounts[0] needs at least one account.
		/// </summary>
		[System.Diagnostics.Conditional("DEBUG")]
		protected void InitializeHowToDesignTime()
		{
			HowToOptions = new HowTo
			{
				SelectedAccount = Accounts[0],
				SelectedPost = new Post
				{
					Name = "Blog Post Name",
					Link = "http://wordpress.org/blogname/postname",
				},
			};
		}
	}
}
