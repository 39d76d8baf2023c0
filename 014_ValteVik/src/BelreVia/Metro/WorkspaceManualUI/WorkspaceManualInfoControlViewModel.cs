/*
 * Holds the view-model side of the manual info panel and talks to the rest of the application only
 * through a messenger resolved in Initialize. The rename, export and apply-author commands each
 * publish a message carrying the current manual's file path or author. An info edit writes the
 * description and author into the current document manual and then publishes a flush message.
 * Setting Manual re-subscribes to manual-changed messages so that a rename updates Title. Because
 * _messenger is assigned only in Initialize, the commands, the event and the Manual setter all
 * need Initialize to have run first.
 */
using System;
using System.Linq;

using Se7enRedLines.UI.MVVM;
using SOLVARIO.UI;

using GalaSoft.MvvmLight.Messaging;
using SOLVARIO.Common;
using SOLVARIO.Common.Data;
using static SOLVARIO.Common.DocManualMsg;
using SOLVARIO.Common.Logging;
using SOLVARIO.UI.Data;

namespace BelreVia.Metro.WorkspaceManualUI
{
	public class WorkspaceManualInfoControlViewModel : UserControlViewModel
	{
		protected override void Initialize()
		{
			base.Initialize();
			_messenger = SOLVARIO.Common.PDRuntimeContext.Current.IoC.Resolve<IMessenger>();
			this.AddEvent(EventInfoChanged, OnInfoChanged);
			this.AddCommand(CommandManualRename, DoRenameManual);
			this.AddCommand(CommandExportToPackage, ExportToPackage);
			this.AddCommand(CommandApplyAuthorName, DoApplyAuthorName);
		}

		private void DoApplyAuthorName()
		{
			_messenger.Publish(new ApplyAuthorToArticlesMessage(Manual.Author));
		}

		private void ExportToPackage()
		{
			_messenger.Publish(new UserActionMsg.ExportManualAsPackageMessage(Manual.OriginalFilePath));
		}

		private void OnInfoChanged()
		{
			DocumentManual manual = CoreGlobal.CurrentManual;
			manual.Description = Manual.Description;
			manual.Author = new DocumentAuthor(Manual.Author);
			DoFlushManual();
		}
		#region Properties
		private ManualViewModel _manual;
		public ManualViewModel Manual
		{
			get { return _manual; }
			set
			{
				// Runs only when Set reports a change, so assigning the same manual does not
				// subscribe again.
				if (Set("Manual", ref _manual, value) && !IsInDesignMode)
				{
					OnManualChanged();
				}
			}
		}
		#endregion

		#region Commands
		internal const string CommandManualRename = "manual.rename";
		internal const string CommandExportToPackage = "export.topackage";
		internal const string CommandApplyAuthorName = "manual.applyauthor";
		#endregion
	
		#region Events
		public const string EventInfoChanged = "infochanged";
		#endregion

		#region Fields
		private IMessenger _messenger;
		#endregion
		#region Methods
		
		protected void OnManualChanged()
		{
			// Clears this recipient's earlier registrations before subscribing, so switching
			// manuals does not stack handlers.
			_messenger.Unregister(this);
			_messenger.Subscribe<ManualChangedMessage>(this, OnManualChanged);
		}
	
		private void OnManualChanged(ManualChangedMessage e)
		{
			// The message may arrive off the UI thread, so Title is changed on the dispatcher
			// thread.
			Dispatcher.Invoke(new Action(() =>
			{
				// Ignores messages about other manuals, or any message when no manual is set.
				if (Manual == null || Manual.OriginalFilePath != e.ManualFileName)
				{
					return;
				}
				// First throws if the workspace has no manual at that path.
				var manualReference = CoreGlobal.Workspace.Manuals.First(m => m.Path == e.ManualFileName);
				Manual.Title = manualReference.Title;
			}));
		}
	
		protected void DoFlushManual()
		{
			_messenger.Publish(new UserActionMsg.ManualFlushMessage(Manual.OriginalFilePath));
		}

		private void DoRenameManual()
		{
			_messenger.Publish(new UserActionMsg.ManualRenameMessage(Manual.OriginalFilePath));
		}
		#endregion

		protected override void InitializeDesignTime()
		{
			// Sample data for the designer goes straight into the field, which bypasses the setter
			// and its messenger subscription.
			_manual = new ManualViewModel("New Manual", "Default Description", "Anonimous", DateTime.Now, string.Empty);
		}
	}
}
