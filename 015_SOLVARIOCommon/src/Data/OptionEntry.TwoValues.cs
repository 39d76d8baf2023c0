/*
 * An option with an on/off flag and two values, such as the Default capture modifier entry holding
 * CaptureAlways and LeftCtrl.
 */
namespace SOLVARIO.Common.Data
{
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

        public bool IsChecked { get; set; }

        public T1 Value1 { get; set; }
        
        public T2 Value2 { get; set; }

        /// <summary>
        /// Set changes all three properties in one call.
        /// </summary>
        public void Set(bool isChecked, T1 value1, T2 value2)
        {
            IsChecked = isChecked;
            Value1 = value1;
            Value2 = value2;
        }
    }
}
