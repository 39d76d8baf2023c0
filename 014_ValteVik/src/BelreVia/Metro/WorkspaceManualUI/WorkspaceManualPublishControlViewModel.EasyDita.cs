using System;
using System.Linq;
using System.Collections.ObjectModel;
using Se7enRedLines.UI.MVVM;
using BelreVia.Metro.Dialogs.EasyDita;
using BelreVia.Metro.Models;
using static BelreVia.Metro.Models.FileMenuPublishing;
using SOLVARIO.Common;
using SOLVARIO.Common.Data;
using SOLVARIO.Common.Data.Template;
using SOLVARIO.Core.UI;
using SOLVARIO.Outputs.Job;
using SOLVARIO.Outputs.Remote.EasyDita;


namespace BelreVia.Metro.WorkspaceManualUI
{
	public partial class WorkspaceManualPublishControlViewModel : UserControlViewModel
	{
		#region EasyDita

		private EasyDita _easyDitaOptions;

		public EasyDita EasyDitaOptions
		{
			get { return _easyDitaOptions; }
			set { Set(() => EasyDitaOptions, ref _easyDitaOptions, value); }
		}

		#endregion

		// ---------------------------------------------

		#region Commands

		private const string CommandEasyDitaFolderBrowse = "easydita.folder.browse";
		private const string CommandEasyDitaFolderAssetsBrowse = "easydita.folderassets.browse";
		private const string CommandPublishEasyDita = "publish.easydita";

		#endregion

		// ---------------------------------------------

		protected void InitializeEasyDita()
		{
			// Register commands for EasyDita.
			this.AddCommand(CommandEasyDitaFolderBrowse, this.DoEasyDitaFolderBrowse);
			// InitializeEasyDita writes the options field directly, not through the
			// EasyDitaOptions setter, so no change notification is raised for it.
			this.AddCommand(CommandEasyDitaFolderAssetsBrowse, this.DoEasyDitaFolderAssetsBrowse);
			this.AddCommand(CommandPublishEasyDita, this.DoPublishEasyDita);

			// Initialize options for EasyDita publish.
			_easyDitaOptions = new EasyDita();
		}

		/// <summary>
		/// The repository check runs before the try block. A mismatch shows its own message and
		/// stops here, so no job is built.
		/// </summary>
		private void DoPublishEasyDita()
		{
			var options = EasyDitaOptions;

			if (!CheckEasyDitaRepositoryForAssetsAndFile(options.SelectedResource, options.AssetsFolder))
			{
				return;
			}

			try
			{
				// First and the cast throw if the account is missing or is not an EasyDitaAccount;
				// the catch shows only a generic message.
				var account = (EasyDitaAccount) CoreGlobal.Workspace.Accounts.First(a => a.Id == options.SelectedAccount.Id);
				var outputOptions = new OutputDocumentOptions
				{
					ImageQuality = ExportOptions.ImageQuality,
					ImageScale = Math.Round(ExportOptions.ImageScale, 2),
				};
				// The 'as' gives null when the current template is not an IDitaTemplate.
				var props = new EasyDitaJobProperties(account, GetCurrentTemplate() as IDitaTemplate, options.SelectedResource)
				{
					OutputOptions = outputOptions,
					HasWatermark = IsTrialExpired,
				};
				// An explicit assets container is passed only when autogeneration is off.
				// Otherwise AssetsContainer keeps the default value of the properties object.
				if (!options.AutogenerateAssetsFolder)
				{
					props.AssetsContainer = options.AssetsFolder;
				}

				var job = new EasyDitaJob(props);
				DoPublishJob("Publish Manual to easyDITA", job);
			}
			catch (Exception) 
			{
				SOLVARIO.Core.UI.PDMessageBox.Error("Error", "Unknown error occurred.");
			}		
		}

		/// <summary>
		/// Returns true when autogeneration is on or when either argument is null. Otherwise it
		/// compares the Ids of the two root repositories, and on a mismatch it shows an error and
		/// returns false.
		/// </summary>
		private bool CheckEasyDitaRepositoryForAssetsAndFile(RepositoryResource selectedFile, RepositoryContainer assetsFolder)
		{
			if (EasyDitaOptions.AutogenerateAssetsFolder)
			{
				return true;
			}

			if (assetsFolder != null && selectedFile != null)
			{
				// GetRoot results are cast with 'as'. A root that is not a Repository gives null,
				// and the Id comparison then throws.
				Repository assetsRepository = assetsFolder.GetRoot() as Repository, fileRepository = selectedFile.GetRoot() as Repository;
				if (assetsRepository.Id != fileRepository.Id)
				{
					PDMessageBox.Error("ValteVik", "File folder and Assets folder should be in the same repository.");
					return false;
				}			
			}
			return true;
		}

		private void DoEasyDitaFolderBrowse()
		{
			var options = EasyDitaOptions;

			var account = CoreGlobal.Workspace.Accounts.First(a => a.Id == options.SelectedAccount.Id);
			var browser = new EasyDitaBrowseDialog();
			// The browse dialog accepts only RepositoryResource items. The chosen item goes to
			// OnResourceSelected, which can refuse it.
			var context = new EasyDitaBrowseDialogContext((EasyDitaAccount) account, CheckResourceSelection, item => OnResourceSelected(item as RepositoryResource))
			{
				Title = "Please choose dita file for uploader",
				OnlyFolder = false,
				Selected = options.SelectedResource,
			};
			browser.ShowDialog(context);
		}

		private bool CheckResourceSelection(RepositoryItem item)
		{
			return item is RepositoryResource;
		}

		private bool CheckContainerSelection(RepositoryItem item)
		{
			return item is RepositoryContainer;
		}

		/// <summary>
		/// On a repository mismatch this returns false and keeps the old SelectedResource.
		/// </summary>
		private bool OnResourceSelected(RepositoryResource resource)
		{
			var options = EasyDitaOptions;

			if (!CheckEasyDitaRepositoryForAssetsAndFile(resource, options.AssetsFolder))
			{
				return false;
			}
			options.SelectedResource = resource;
			CheckCanBePublish();
			return true;
		}

		private void DoEasyDitaFolderAssetsBrowse()
		{
			var options = EasyDitaOptions;

			var account = CoreGlobal.Workspace.Accounts.First(a => a.Id == options.SelectedAccount.Id);
			var browser = new EasyDitaBrowseDialog();
			// This dialog is limited to folders, and CheckContainerSelection accepts only
			// containers.
			var context = new EasyDitaBrowseDialogContext((EasyDitaAccount) account, CheckContainerSelection, item => OnFolderAssetsSelected(item as RepositoryContainer))
			{
				Title = "Please choose assets folder",
				OnlyFolder = true,
				Selected = options.AssetsFolder,
			};
			browser.ShowDialog(context);
		}

		/// <summary>
		/// With no file selected yet, any folder is accepted. The repository rule is checked again
		/// once a file is chosen.
		/// </summary>
		private bool OnFolderAssetsSelected(RepositoryContainer item)
		{
			var options = EasyDitaOptions;

			if (options.SelectedResource != null && !CheckEasyDitaRepositoryForAssetsAndFile(options.SelectedResource, item))
			{
				return false;
			}
			options.AssetsFolder = item;
			CheckCanBePublish();
			return true;
		}

		/// <summary>
		/// Calls are removed where DEBUG is not defined. This fills in sample recent folders and
		/// the first account, so Accounts must not be empty.
		/// </summary>
		[System.Diagnostics.Conditional("DEBUG")]
		protected void InitializeEasyDitaDesignTime()
		{
			EasyDitaOptions = new EasyDita
			{
				SelectedAccount = Accounts[0],
				RecentFolders = new ObservableCollection<PublishFolderModel>
				{
					new PublishFolderModel{Name = "Folder", Path="Path"},
					new PublishFolderModel{Name = "Folder1", Path="Path1"},
				}
			};
		}

	}
}
