using System.Reactive.Linq;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Styling;
using Avalonia.Themes.Fluent;
using AgentUp.Desktop.Features.Workspaces.ViewModels;
using AgentUp.Desktop.Features.Workspaces.Views;
using AgentUp.Desktop.Services;

namespace AgentUp.Desktop;

public sealed class App : Application
{
    public override void Initialize()
    {
        RequestedThemeVariant = ThemeVariant.Dark;
        Styles.Add(new FluentTheme());
    }

    public override void OnFrameworkInitializationCompleted()
    {
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
            desktop.MainWindow = CreateMainWindow(AgentUpClient.FromEnvironment());
        base.OnFrameworkInitializationCompleted();
    }

    // The window and its view model over the given client; the workspaces load once at start.
    public static MainWindow CreateMainWindow(AgentUpClient client)
    {
        var viewModel = new MainViewModel(client);
        viewModel.Sidebar.RefreshCommand.Execute().Subscribe();
        return new MainWindow { DataContext = viewModel };
    }
}
