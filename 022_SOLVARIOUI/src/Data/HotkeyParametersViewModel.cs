/*
 * Wraps the list of hotkey rows; the collection is created in the constructor, so it is never null
 * unless a subclass replaces it.
 */
using GalaSoft.MvvmLight;
using System.Collections.ObjectModel;

namespace SOLVARIO.UI.Data
{
    public class HotkeyParametersViewModel : ObservableObject
    {
        public HotkeyParametersViewModel()
        {
            Hotkeys = new ObservableCollection<HotkeyInfoViewModel>();
        }

        public ObservableCollection<HotkeyInfoViewModel> Hotkeys { get; protected set; }
    }
}
