/*
 * Reports the name of the method that reads these properties, either alone or as Type::Method, by
 * walking the current stack trace.
 */
using System.Diagnostics;

namespace AlroLio.Kernel.Common.Logging
{
    public class LogHelper
    {
        public static string CurrentMethodName
        {
            get
            {
                var st = new StackTrace();
                // Frame 0 is the getter itself, so frame 1 is its caller.
                var frame = st.GetFrame(1);
                var method = frame.GetMethod();
                return method.Name;
            }
        }

        public static string ClassAndMethodName
        {
            get
            {
                var st = new StackTrace();
                var frame = st.GetFrame(1);
                var method = frame.GetMethod();

                return string.Format("{0}::{1}", method.DeclaringType.Name, method.Name);
            }
        }
    }
}
