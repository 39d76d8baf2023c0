/*
 * An option with an on/off flag and one value; the parameterless constructor leaves IsChecked
 * false and Value at default(T).
 */
namespace SOLVARIO.Common.Data
{
    public class OptionEntry<T>
    {
        public OptionEntry()
        {
        }

        public OptionEntry(bool isChecked, T value)
        {
            IsChecked = isChecked;
            Value = value;
        }

        public bool IsChecked { get; set; }

        public T Value { get; set; }

        public void Set(bool isChecked, T value)
        {
            IsChecked = isChecked;
            Value = value;
        }
    }
}
