/*
 * Publishes a manual to a WordPress blog post, as one partial of the publish view model.
 * InitializeWordPress resolves the provider factory, registers the browse and publish commands,
 * and creates empty WordPressOptions. The browse dialog stores the chosen post in
 * WordPressOptions.SelectedPost. DoPublishWordPress then builds job properties from the selected
 * account, the template and the post, and hands the job to DoPublishJob.
 */
using System;
using System.Linq;
using Se7enRedLines.UI.MVVM;
using BelreVia.Metro.Dialogs.WordPress;
using static BelreVia.Metro.Models.FileMenuPublishing;
using SOLVARIO.Common;
using SOLVARIO.Common.Data;
using SOLVARIO.Common.Data.Template;
using SOLVARIO.Outputs.Job;
using SOLVARIO.Outputs.Remote.Wordpress;
using SOLVARIO.Outputs.Remote.Wordpress.Models;

namespace BelreVia.Metro.WorkspaceManualUI
{
	public partial class WorkspaceManualPublishControlViewModel : UserControlViewModel
	{
		#region WordPress

		private WordPress _wordpressOptions;

		public WordPress WordPressOptions
		{
			get { return _wordpressOptions; }
			set { Set(() => WordPressOptions, ref _wordpressOptions, value); }
		}

		#endregion

		// ---------------------------------------------

		#region Commands

		private const string CommandWordPressBrowse = "wordpress.folder.browse";
		private const string CommandPublishWordPress = "publish.wordpress";

		#endregion

		// ---------------------------------------------
		
		private IWordPressProviderFactory _wordpressProviderFactory;

		/// <summary>
		/// Must run before either command fires, because both handlers depend on the resolved
		/// factory and the options object.
		/// </summary>
		protected void InitializeWordPress()
		{
			// Resolve dependencies.
			var ioc = PDRuntimeContext.Current.IoC;
			_wordpressProviderFactory = ioc.Resolve<IWordPressProviderFactory>();

			// Register commands for WordPress.
			this.AddCommand(CommandWordPressBrowse, this.DoWordPressBrowse);
			this.AddCommand(CommandPublishWordPress, this.DoPublishWordPress);

			// Initialize options for WordPress publish.
			WordPressOptions = new WordPress();		
		}

		protected void DoPublishWordPress()
		{
			try
			{
				var confOpts = WordPressOptions;
				// Throws if no account has the selected Id or if that account is not a
				// WordPressAccount; the catch shows a generic message and does not log.
				var account = (WordPressAccount) CoreGlobal.Workspace.Accounts.First(a => a.Id == confOpts.SelectedAccount.Id);
				var outputOptions = new OutputDocumentOptions
				{
					ImageQuality = ExportOptions.ImageQuality,
					ImageScale = Math.Round(ExportOptions.ImageScale, 2),
				};
				// The 'as' gives null when the current template is not an IWordPressTemplate. The
				// watermark follows IsTrialExpired.
				var props = new WordPressJobProperties(account, GetCurrentTemplate() as IWordPressTemplate, confOpts.SelectedPost)
				{
					OutputOptions = outputOptions,
					HasWatermark = IsTrialExpired,
				};
				var job = new WordPressJob(_wordpressProviderFactory, props);
				DoPublishJob("Publish Manual to WordPress", job);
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
		protected void DoWordPressBrowse()
		{
			var options = WordPressOptions;

			var account = (WordPressAccount) CoreGlobal.Workspace.Accounts.First(a => a.Id == options.SelectedAccount.Id);
			var browser = new WordPressBrowseDialog();
			var context = new WordPressBrowseDialogContext(account, CheckBlogPostSelection, OnBlogPostSelected)
			{
				Title = "Please choose a blog post",
				Selected = options.SelectedPost,
			};
			browser.ShowDialog(context);
		}

		/// <summary>
		/// Accepts every post, so the dialog applies no filter.
		/// </summary>
		private bool CheckBlogPostSelection(Post post)
		{
			return true;
		}

		/// <summary>
		/// Stores the chosen post and re-runs CheckCanBePublish. Returning true accepts the
		/// selection.
		/// </summary>
		protected bool OnBlogPostSelected(Post blogPost)
		{
			WordPressOptions.SelectedPost = blogPost;
			CheckCanBePublish();
			return true;
		}

		/// <summary>
		/// Calls are removed where DEBUG is not defined. Accounts[0] needs at least one account.
		/// </summary>
		[System.Diagnostics.Conditional("DEBUG")]
		protected void InitializeWordPressDesignTime()
		{
			WordPressOptions = new WordPress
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
