using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.VisualTree;

namespace AgentUp.Desktop.Tests;

public class ApplicationTests
{
    private const string WebConsole = "/api/workspaces/shop/applications/web/console";

    private static string[] Texts(Control control) =>
        control.GetVisualDescendants().OfType<TextBlock>().Where(text => text.IsEffectivelyVisible).Select(text => text.Text ?? "").ToArray();

    [AvaloniaFact]
    public void A_workspace_shows_its_applications_as_tabs_or_no_apps()
    {
        var window = Ui.Open(new FakeServer());
        Assert.Equal(["web", "cache"], Texts(window.Find<ListBox>("ApplicationTabs")));
        Assert.Equal(0, window.Find<ListBox>("ApplicationTabs").SelectedIndex);

        window.ClickItem("WorkspaceListExpanded", 1);
        Assert.Empty(Texts(window.Find<ListBox>("ApplicationTabs")));
        Assert.Contains("No apps in this workspace", Texts(window.Find<Border>("WorkspaceDetail")));
        Assert.False(window.Find<ListBox>("SubNavBar").IsEffectivelyVisible);
    }

    [AvaloniaFact]
    public void An_application_lists_console_and_its_ports_as_sub_tabs()
    {
        var window = Ui.Open(new FakeServer());
        Assert.Equal(["Console", "8000", "6390"], Texts(window.Find<ListBox>("SubNavBar")));
        Assert.Equal(0, window.Find<ListBox>("SubNavBar").SelectedIndex);
        Assert.True(window.Find<ScrollViewer>("ConsolePane").IsVisible);

        window.ClickItem("ApplicationTabs", 1);
        Assert.Equal(["Console"], Texts(window.Find<ListBox>("SubNavBar")));
    }

    [AvaloniaFact]
    public async Task The_console_shows_the_lines_the_server_sent_and_newer_ones_after_a_reload()
    {
        var server = new FakeServer { Consoles = { [WebConsole] = """["Serving HTTP on port 8000", "GET / 200"]""" } };
        var window = Ui.Open(server);
        await Ui.Until(() => Texts(window.Find<ItemsControl>("ConsoleOutput")).Length == 2);
        Assert.Equal(["Serving HTTP on port 8000", "GET / 200"], Texts(window.Find<ItemsControl>("ConsoleOutput")));

        server.Consoles[WebConsole] = """["Serving HTTP on port 8000", "GET / 200", "GET /about 200"]""";
        window.Click(window.Find<Button>("ReloadButton"));
        await Ui.Until(() => Texts(window.Find<ItemsControl>("ConsoleOutput")).Length == 3);

        // The server answers 404 for cache's console: the lines are left empty.
        window.ClickItem("ApplicationTabs", 1);
        await Ui.Until(() => Texts(window.Find<ItemsControl>("ConsoleOutput")).Length == 0);
    }

    [AvaloniaFact]
    public void A_tcp_port_shows_the_info_panel()
    {
        var window = Ui.Open(new FakeServer());
        window.ClickItem("SubNavBar", 2);

        var shown = Texts(window.Find<Border>("WorkspaceDetail"));
        Assert.Contains("TCP port", shown);
        Assert.Contains("This port is not an HTTP service.", shown);
        Assert.False(window.Find<ScrollViewer>("ConsolePane").IsVisible);
        Assert.False(window.Find<Panel>("PortPane").IsVisible);
    }
}
