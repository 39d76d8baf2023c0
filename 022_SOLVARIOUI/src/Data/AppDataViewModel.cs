/*
 * Holds the workspace list and one current workspace as bindable state; the converter puts the
 * current workspace only in CurrentWorkspace and the rest in Workspaces.
 */
using System.Collections.ObjectModel;
using GalaSoft.MvvmLight;

namespace SOLVARIO.UI.Data
{
    public class AppDataViewModel : ObservableObject
    {
        private WorkspaceViewModel _currentWorkspace;

        public AppDataViewModel()
        {
            this.Workspaces = new ObservableCollection<WorkspaceViewModel>();
        }

       public WorkspaceViewModel CurrentWorkspace
       {
           get { return _currentWorkspace; }
           set
           {
              this.Set("CurrentWorkspace", ref _currentWorkspace, value);
           }
       }

       /// <summary>
       /// Replacing the collection from a subclass raises no PropertyChanged, because this
       /// auto-property does not go through Set.
       /// </summary>
       public ObservableCollection<WorkspaceViewModel> Workspaces { get; protected set; }
    }
}
