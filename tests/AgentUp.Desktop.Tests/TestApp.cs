using Avalonia;
using Avalonia.Headless;
using Avalonia.ReactiveUI;

[assembly: AvaloniaTestApplication(typeof(AgentUp.Desktop.Tests.TestApp))]

namespace AgentUp.Desktop.Tests;

// The program's own App on the headless platform, with ReactiveUI as Program sets it up.
public static class TestApp
{
    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<App>().UseHeadless(new AvaloniaHeadlessPlatformOptions()).UseReactiveUI();
}
