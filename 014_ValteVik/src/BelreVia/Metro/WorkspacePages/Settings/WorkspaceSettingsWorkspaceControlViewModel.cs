/*
 * Backs the workspace settings view with a snapshot of the app data, holding the current workspace
 * and the list of workspaces, and two commands. Initialize loads the snapshot, resolves the
 * messenger, registers the commands and subscribes to workspace-opened messages, which replace the
 * snapshot. Opening hands a workspace's root directory to OSHelper.OpenFile, and moving publishes
 * a move request for another handler to act on.
 */
#region

using OSHelper = SOLVARIO.Core.OSHelper;
using System;
using System.Diagnostics.CodeAnalysis;
using GalaSoft.MvvmLight.Messaging;
using SOLVARIO.Common;
using SOLVARIO.Common.Data;
using SOLVARIO.UI.Data;
using Se7enRedLines.UI.MVVM;

#endregion

namespace BelreVia.Metro.WorkspacePages.Settings
{
    [SuppressMessage("ReSharper", "VirtualMemberCallInConstructor")]
    public class WorkspaceSettingsWorkspaceControlViewModel : UserControlViewModel
    {
        private AppDataViewModel _appData;
        private IMessenger _messenger;

        public AppDataViewModel AppData
        {
            get
            {
                return _appData;
            }
            set
            {
                Set(() => AppData, ref _appData, value);
            }
        }

        protected override void Initialize()
        {
            base.Initialize();
            AppData = CoreGlobal.AppData.ToViewModel();
            var ioc = PDRuntimeContext.Current.IoC;
            _messenger = ioc.Resolve<IMessenger>();
            InitializeCommands();
            _messenger.Subscribe<UIMsg.WorkspaceOpenedMessage>(this, OnWorkspaceOpened);
        }

        /// <summary>
        /// A new AppData object is assigned rather than the old one updated, so bindings pick up
        /// the newly opened workspace as current.
        /// </summary>
        private void OnWorkspaceOpened(UIMsg.WorkspaceOpenedMessage obj)
        {
            AppData = CoreGlobal.AppData.ToViewModel();
        }

        public const string CommandWorkspaceOpen = "workspace.open";
        public const string CommandWorkspaceMove = "workspace.move";

        private void InitializeCommands()
        {
            this.AddCommand<WorkspaceViewModel>(CommandWorkspaceOpen, DoWorkspaceOpen);
            this.AddCommand<WorkspaceViewModel>(CommandWorkspaceMove, DoWorkspaceMove);
        }

        /// <summary>
        /// Opens the workspace's root folder, RootDir, not the path of its workspace file.
        /// </summary>
        private void DoWorkspaceOpen(WorkspaceViewModel e)
        {
            OSHelper.OpenFile(e.RootDir);
        }

        private void DoWorkspaceMove(WorkspaceViewModel e)
        {
            _messenger.Publish(new UserActionMsg.MoveWorkspaceMessage());
        }

        /// <summary>
        /// Sample workspaces for the designer only; the messenger is not resolved and no commands
        /// are registered here.
        /// </summary>
        protected override void InitializeDesignTime()
        {
            AppData = new AppDataViewModel()
            {
                CurrentWorkspace = new WorkspaceViewModel("Workspace 1", DateTime.Now, @"c:\folder1\file1.name") { RootDir = @"c:\folder1" },
                Workspaces =
                {
                    new WorkspaceViewModel("Workspace 2", DateTime.Now, @"c:\folder2\file2.name") {RootDir = @"c:\folder2"},
                    new WorkspaceViewModel("Workspace 3", DateTime.Now, @"c:\folder3\file3.name") {RootDir = @"c:\folder3"}
                }
            };
        }
    }
}
