/*
 * Prepares the process for loading the Windows App Runtime. It records the application's base
 * directory in a process environment variable and then calls the native EnsureIsLoaded entry
 * point. It is reached from the module initializer in the WindowsAppRuntime.Common namespace, so
 * it runs at module load before the app's own code.
 */
using Microsoft.Windows.ApplicationModel.WindowsAppRuntime.Common;
using Microsoft.Windows.ApplicationModel.DynamicDependency;
using System;
using System.Runtime.Versioning;

namespace Microsoft.Windows.Foundation.UndockedRegFreeWinRTCS
{
    [global::System.Runtime.CompilerServices.Ignores_Access_Checks_To("WinRT.Runtime")]
    [global::System.Runtime.CompilerServices.Ignores_Access_Checks_To("ValteVik.Windows")]
    [global::System.Runtime.CompilerServices.Ignores_Access_Checks_To("Microsoft.Windows.SDK.NET")]
    [global::System.Runtime.CompilerServices.Ignores_Access_Checks_To("ValteVik.Contracts")]
    [global::System.Runtime.CompilerServices.Ignores_Access_Checks_To("ValteVik.Intelligence")]
    [global::System.Runtime.CompilerServices.Ignores_Access_Checks_To("ValteVik.Windows.Capture")]
    [global::System.Runtime.CompilerServices.Ignores_Access_Checks_To("ValteVik.Windows.Export")]
    [global::System.Runtime.CompilerServices.Ignores_Access_Checks_To("ValteVik.Windows.Integrations")]
    [global::System.Runtime.CompilerServices.Ignores_Access_Checks_To("ValteVik.Windows.Licensing")]
    [global::System.Runtime.CompilerServices.Ignores_Access_Checks_To("ValteVik.Windows.Project")]
    [global::System.Runtime.CompilerServices.Ignores_Access_Checks_To("ValteVik.Windows.RegionPicker")]
    [global::System.Runtime.CompilerServices.Ignores_Access_Checks_To("ValteVik.Windows.Settings")]
    [global::System.Runtime.CompilerServices.Ignores_Access_Checks_To("ValteVik.Windows.Storage")]
    [global::System.Runtime.CompilerServices.Ignores_Access_Checks_To("ValteVik.Windows.Update")]
    [global::System.Runtime.CompilerServices.Ignores_Access_Checks_To("ValteVik.Windows.VideoCompositing")]
    #pragma warning disable CS9113
    internal class AutoInitialize
    #pragma warning restore CS9113
    {
        // Order matters here. The environment variable is written first so it is already present
        // in the process environment when the native load call runs.
        internal static void AccessWindowsAppSDK()
        {
            // AppContext.BaseDirectory is the application's base directory. SetEnvironmentVariable
            // with no target changes only this process's environment, not user or machine
            // settings.
            Environment.SetEnvironmentVariable("MICROSOFT_WINDOWSAPPRUNTIME_BASE_DIRECTORY", AppContext.BaseDirectory);

            NativeMethods.WindowsAppRuntime_EnsureIsLoaded();
        }
    }
}
