/*
 * Groups the four settings sections (general, capturing, hotkeys, editor) into one bindable
 * object. UIOptionsMapper.ToViewModel builds it from a DocumentAppDataOptions, and
 * UIOptionsMapper.ReMap later copies each section back into the same kind of entity. Each section
 * setter goes through Set, so replacing a whole section raises PropertyChanged only when the new
 * reference differs.
 */
using GalaSoft.MvvmLight;

namespace SOLVARIO.UI.Data
{
    public class AppDataOptionsViewModel : ObservableObject
    {
        #region Private

        private GeneralParametersViewModel _general;
        private CapturingParametersViewModel _capturing;
        private HotkeyParametersViewModel _hotkeys;
        private EditorParametersViewModel _editor;

        #endregion

        #region Public Properties

        public GeneralParametersViewModel General
        {
            get { return _general; }
            set { Set("General", ref _general, value); }
        }

        public CapturingParametersViewModel Capturing
        {
            get { return _capturing; }
            set { Set("Capturing", ref _capturing, value); }
        }

        public HotkeyParametersViewModel Hotkeys
        {
            get { return _hotkeys; }
            set { Set("Hotkeys", ref _hotkeys, value); }
        }
        public EditorParametersViewModel Editor
        {
            get { return _editor; }
            set { Set("Editor", ref _editor, value); }
        }
        
        #endregion
    }
}
