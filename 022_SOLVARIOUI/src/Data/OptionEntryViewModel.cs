/*
 * Wraps a Common.Data.OptionEntry as an option that can be switched on or off and carries one or
 * two values, and turns it back into a fresh entry. The two classes match the one-value and
 * two-value entry shapes; both raise PropertyChanged through Set.
 */
using GalaSoft.MvvmLight;

namespace SOLVARIO.UI.Data
{
    public class OptionEntryViewModel<T> : ObservableObject
    {
        #region Private

        private bool _isChecked;
        private T _value;

        #endregion

        /// <summary>
        /// Copies IsChecked and Value from the model entry; after that the view model keeps no link
        /// to it, so later edits stay here until written back.
        /// </summary>
        public OptionEntryViewModel(Common.Data.OptionEntry<T> option)
            : this(option.IsChecked, option.Value)
        {
        }


        public OptionEntryViewModel(bool isChecked, T value)
        {
            _isChecked = isChecked;
            _value = value;
        }

        #region Public Properties

        public bool IsChecked
        {
            get { return _isChecked; }
            set { Set("IsChecked", ref _isChecked, value); }
        }

        public T Value
        {
            get { return _value; }
            set { Set("Value", ref _value, value); }
        }

        /// <summary>
        /// Builds a new model entry from the current state; round trip example: an entry (true, 5)
        /// becomes a view model with IsChecked true and Value 5, and ToOptionEntry yields a new
        /// (true, 5).
        /// </summary>
        public Common.Data.OptionEntry<T> ToOptionEntry()
        {
            return new Common.Data.OptionEntry<T>(IsChecked, Value);
        }

        #endregion
    }

    /// <summary>
    /// Same pattern with two values; the constructor and ToOptionEntry keep the order IsChecked,
    /// Value1, Value2.
    /// </summary>
    public class OptionEntryViewModel<T1, T2> : ObservableObject
    {
        #region Private

        private bool _isChecked;
        private T1 _value1;
        private T2 _value2;

        #endregion

        public OptionEntryViewModel(Common.Data.OptionEntry<T1, T2> option)
            : this(option.IsChecked, option.Value1, option.Value2)
        {
        }

        public OptionEntryViewModel(bool isChecked, T1 value1, T2 value2)
        {
            _isChecked = isChecked;
            _value1 = value1;
            _value2 = value2;
        }

        #region Public Properties

        public bool IsChecked
        {
            get { return _isChecked; }
            set { Set("IsChecked", ref _isChecked, value); }
        }

        public T1 Value1
        {
            get { return _value1; }
            set { Set("Value1", ref _value1, value); }
        }

        public T2 Value2
        {
            get { return _value2; }
            set { Set("Value2", ref _value2, value); }
        }

        public Common.Data.OptionEntry<T1, T2> ToOptionEntry()
        {
            return new Common.Data.OptionEntry<T1, T2>(IsChecked, Value1, Value2);
        }

        #endregion
    }
}
