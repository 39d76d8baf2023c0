/*
 * Starts the WinUI app by hand. It initializes the WinRT COM wrappers, then starts the XAML
 * application. Inside the start callback it installs a dispatcher-queue synchronization context
 * before constructing App, so awaits on the UI thread resume there.
 */
using Microsoft.UI.Dispatching;

namespace ValteVik.Windows;

internal static class Program
{
    [STAThread]
    private static int Main()
    {
        LaunchDiagnostics.Mark("Windows Runtime initialization");
        try
        {
            WinRT.ComWrappersSupport.InitializeComWrappers();

            LaunchDiagnostics.Mark("WinUI startup");
            Microsoft.UI.Xaml.Application.Start(initialization =>
            {
                LaunchDiagnostics.Mark("WinUI dispatcher");
                try
                {
                    SynchronizationContext.SetSynchronizationContext(new DispatcherQueueSynchronizationContext(DispatcherQueue.GetForCurrentThread()));
                    _ = new App();
                }
                catch (Exception error)
                {
                    LaunchDiagnostics.Fail(error);
                    // A failure inside the callback ends the process with code 1 rather than
                    // returning through Main.
                    Environment.Exit(1);
                }
            });
            return Environment.ExitCode;
        }
        catch (Exception error)
        {
            LaunchDiagnostics.Fail(error);
            return 1;
        }
    }
}
