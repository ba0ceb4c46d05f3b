/*
 * Sets the app up at launch. It merges the WinUI control resources and registers for app
 * notifications. It reads appsettings.json from the executable's folder and builds a DataService
 * that logs to the debugger. It then creates the main view model on the current thread's
 * dispatcher queue, shows the window and starts the first load. The three metadata methods pass
 * every XAML type lookup to the controls library's provider.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.XamlTypeInfo;
using Microsoft.Windows.AppNotifications;
using QuavoRix.WinUI.Services;
using QuavoRix.WinUI.ViewModels;
using QuavoRix.WinUI.Views;

namespace QuavoRix.WinUI;

/// <summary>With no XAML compiler, the controls' metadata comes from the controls library.</summary>
public sealed class App : Application, IXamlMetadataProvider
{
    private readonly XamlControlsXamlMetaDataProvider _metadata = new();
    private MainWindow? _window;

    public IXamlType GetXamlType(Type type) => _metadata.GetXamlType(type);
    public IXamlType GetXamlType(string fullName) => _metadata.GetXamlType(fullName);
    public XmlnsDefinition[] GetXmlnsDefinitions() => _metadata.GetXmlnsDefinitions();

    protected override async void OnLaunched(LaunchActivatedEventArgs args)
    {
        // Merged before the window is created, because the window's constructor loads its XAML and
        // that view needs the control styles.
        Resources.MergedDictionaries.Add(new XamlControlsResources());
        // Registered before any data call, because a failing DataService call can show an app
        // notification; Program unregisters after the app exits.
        AppNotificationManager.Default.Register();

        var configuration = new ConfigurationBuilder()
            .SetBasePath(AppContext.BaseDirectory)
            .AddJsonFile("appsettings.json")
            .Build();
        var loggerFactory = LoggerFactory.Create(logging => logging.AddDebug());
        var viewModel = new MainViewModel(
            new DataService(configuration, loggerFactory.CreateLogger<DataService>()),
            DispatcherQueue.GetForCurrentThread());

        _window = new MainWindow(viewModel);
        // Set after construction because the window's constructor itself needs the view model.
        viewModel.Window = _window;
        _window.Activate();
        // The window is activated first, so it is already on screen while the first data load
        // runs.
        await viewModel.LoadAsync();
    }
}
