/*
 * Runs Windows App SDK start-up automatically when this module loads. A module-initializer method
 * hands off to AutoInitialize.AccessWindowsAppSDK in the UndockedRegFreeWinRTCS namespace, so
 * application code never has to call it and it happens before other code in the module runs.
 */
using Microsoft.Windows.Foundation.UndockedRegFreeWinRTCS;
using System.Runtime.CompilerServices;

namespace Microsoft.Windows.ApplicationModel.WindowsAppRuntime.Common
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
    internal class AutoInitialize
    {
        // The runtime calls a ModuleInitializer method once, when the module is first loaded. The
        // method must stay static, parameterless, void-returning and at least internal, or the
        // compiler rejects the attribute.
        [ModuleInitializer]
        internal static void InitializeWindowsAppSDK()
        {
            // The name is fully qualified because both namespaces declare a class named
            // AutoInitialize. An unqualified name here would bind to this class instead.
            global::Microsoft.Windows.Foundation.UndockedRegFreeWinRTCS.AutoInitialize.AccessWindowsAppSDK();
        }
    }
}
