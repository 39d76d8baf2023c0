/*
 * Wraps the single general setting, whether sounds play, as a bindable flag.
 */
using GalaSoft.MvvmLight;

namespace SOLVARIO.UI.Data
{
    public class GeneralParametersViewModel : ObservableObject
    {
        #region Private

        private bool _playSound;
        
        #endregion

        public GeneralParametersViewModel(bool playSound)
        {
            _playSound = playSound;
        }

        #region Public Properties

        public bool PlaySound
        {
            get { return _playSound;  }
            set { Set("PlaySound", ref _playSound, value);  }
        }

        #endregion
    }
}
