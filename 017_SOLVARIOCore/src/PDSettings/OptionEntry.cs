using System;

namespace SOLVARIO.Core.PDSettings
{
    /// <summary>
    /// A value together with an enabled flag. The value is kept even while the option is unchecked.
    /// </summary>
    [Serializable]
    public class OptionEntry<T>
    {
        /// <summary>
        /// The parameterless constructor leaves IsChecked false and the value at its default.
        /// </summary>
        public OptionEntry()
        {
        }
        public OptionEntry(bool isChecked, T value)
        {
            IsChecked = isChecked;
            Value = value;
        }

        /// <summary>
        /// True if user checked this option
        /// </summary>
        public bool IsChecked { get; set; }

        /// <summary>
        /// User value for this option.
        /// </summary>
        public T Value { get; set; }

        public void Set(bool isChecked, T value)
        {
            IsChecked = isChecked;
            Value = value;
        }
    }

    /// <summary>
    /// Two-value variant, for example a capture mode paired with a modifier key.
    /// </summary>
    [Serializable]
    public class OptionEntry<T1, T2>
    {
        public OptionEntry()
        {
        }
        public OptionEntry(bool isChecked, T1 value1, T2 value2)
        {
            IsChecked = isChecked;
            Value1 = value1;
            Value2 = value2;
        }

        /// <summary>
        /// True if user checked this option
        /// </summary>
        public bool IsChecked { get; set; }

        /// <summary>
        /// Main option value
        /// </summary>
        public T1 Value1 { get; set; }

        /// <summary>
        /// Extended option value
        /// </summary>
        public T2 Value2 { get; set; }

        public void Set(bool isChecked, T1 value1, T2 value2)
        {
            IsChecked = isChecked;
            Value1 = value1;
            Value2 = value2;
        }
    }
}
