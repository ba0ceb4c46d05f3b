using System.IO;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Markup;
using QuavoRix.WinUI.ViewModels;

namespace QuavoRix.WinUI.Views;

/// <summary>
/// The main window. Its view is Views/MainView.xaml, loaded at run time (no XAML compiler here)
/// and bound to the view model with {Binding}.
/// </summary>
public sealed class MainWindow : Window
{
    public MainWindow(MainViewModel viewModel)
    {
        Title = "QuavoRix";
        var view = (FrameworkElement)XamlReader.Load(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Views", "MainView.xaml")));
        view.DataContext = viewModel;
        Content = view;
    }
}
