/*
 * Holds the editor's title and description font sizes for binding; values are taken as given with
 * no range checks.
 */
using GalaSoft.MvvmLight;

namespace SOLVARIO.UI.Data
{
    public class EditorParametersViewModel : ObservableObject
    {
        #region Private

        private int _titleFontSize;
        private int _descriptionFontSize;

        #endregion

        /// <summary>
        /// Fields are set directly, so no PropertyChanged is raised during construction.
        /// </summary>
        public EditorParametersViewModel(int titleFontSize, int descriptionFontSize)
        {
            _titleFontSize = titleFontSize;
            _descriptionFontSize = descriptionFontSize;

        }

        #region Public Properties

        public int TitleFontSize
        {
            get { return _titleFontSize; }
            set { Set("TitleFontSize", ref _titleFontSize, value); }
        }

        public int DescriptionFontSize
        {
            get { return _descriptionFontSize; }
            set { Set("DescriptionFontSize", ref _descriptionFontSize, value); }
        }

        #endregion
    }
}
