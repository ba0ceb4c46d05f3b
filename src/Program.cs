/*
 * The app's own entry point. It starts the Windows App SDK bootstrapper and the COM wrappers, then
 * runs the XAML application. The app gets a dispatcher-queue synchronization context, so awaits
 * resume on the UI thread. After Application.Start returns, it unregisters notifications and shuts
 * the bootstrapper down.
 */
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.Windows.ApplicationModel.DynamicDependency;
using Microsoft.Windows.AppNotifications;

namespace QuavoRix.WinUI;

public static class Program
{
    [STAThread]
    private static void Main()
    {
        Bootstrap.Initialize(Microsoft.WindowsAppSDK.Release.MajorMinor);
        WinRT.ComWrappersSupport.InitializeComWrappers();
        Application.Start(callback =>
        {
            System.Threading.SynchronizationContext.SetSynchronizationContext(
                new DispatcherQueueSynchronizationContext(DispatcherQueue.GetForCurrentThread()));
            _ = new App();
        });
        AppNotificationManager.Default.Unregister();
        Bootstrap.Shutdown();
    }
}
