using System.Diagnostics;

namespace AlroLio.Kernel.Common.RunningProcess {
    public static class ProcessHelper {
        /// <summary>
        /// Gets current memory usage in megabytes.
        /// </summary>
        public static int GetMemoryInMBytes() {
            // Measures paged memory, not working set; integer division rounds down, so under 1 MB
            // reads as 0.
            return (int)(Process.GetCurrentProcess().PagedMemorySize64 / (1024 * 1024));
        }
    }
}
