/*
 * Headless UI tests of the workspace sidebar and main area against a FakeServer. They cover the
 * listing and first selection, the error panel and its retry, the empty state, keeping the
 * selection across reloads, and the collapsed avatar rail. Each test opens its window on its own
 * server. Some tests then change that server's Down or Workspaces field before clicking Retry or
 * Reload, to steer what the next load returns.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Media;
using Avalonia.VisualTree;

namespace AgentUp.Desktop.Tests;

public class WorkspaceTests
{
    [AvaloniaFact]
    public void The_server_workspaces_are_listed_and_the_first_is_selected()
    {
        var window = Ui.Open(new FakeServer());

        var list = window.Find<ScrollViewer>("WorkspaceListExpanded");
        // The text blocks are read in visual order, so this also checks that the server's order,
        // shop then notes, is kept.
        Assert.Equal(["shop", "notes"], list.GetVisualDescendants().OfType<TextBlock>().Select(text => text.Text));
        Assert.Equal("shop", window.ViewModel!.Sidebar.SelectedWorkspace!.Name);
        Assert.Equal(["WorkspaceDetail"], window.MainStates());
        Assert.Equal("Online", window.Find<TextBlock>("ServerStatusText").Text);
        // The online badge colour is compared as an exact ARGB value.
        Assert.Equal(Color.FromUInt32(0xFF35A98B), ((ISolidColorBrush)window.Find<Border>("ServerStatusBadge").BorderBrush!).Color);
    }

    [AvaloniaFact]
    public async Task A_server_that_is_down_shows_the_error_until_Retry_reaches_it()
    {
        var server = new FakeServer { Down = true };
        var window = Ui.Open(server);
        await Ui.Until(() => window.MainStates().SequenceEqual(["ErrorPanel"]));
        Assert.Equal("Offline", window.Find<TextBlock>("ServerStatusText").Text);
        Assert.Contains("Connection refused", window.ViewModel!.Sidebar.ErrorMessage);

        server.Down = false;
        // The retry button is found as the only button inside ErrorPanel, so Single fails if the
        // panel ever holds another button.
        window.Click(window.Find<Panel>("ErrorPanel").GetVisualDescendants().OfType<Button>().Single());
        await Ui.Until(() => window.MainStates().SequenceEqual(["WorkspaceDetail"]));
        Assert.Equal("Online", window.Find<TextBlock>("ServerStatusText").Text);
    }

    [AvaloniaFact]
    public async Task A_server_without_workspaces_shows_the_empty_state()
    {
        var window = Ui.Open(new FakeServer { Workspaces = "[]" });
        await Ui.Until(() => window.MainStates().SequenceEqual(["EmptyState"]));
    }

    [AvaloniaFact]
    public async Task Reload_keeps_the_selected_workspace_while_the_server_has_it()
    {
        var server = new FakeServer();
        var window = Ui.Open(server);
        // Item 1 is "notes", so the reload below must keep that selection rather than fall back to
        // "shop".
        window.ClickItem("WorkspaceListExpanded", 1);

        window.Click(window.Find<Button>("ReloadButton"));
        await Ui.Until(() => window.ViewModel!.Sidebar.SelectedWorkspace?.Id == "notes");

        // Replacing the quoted "notes" in the Shop data leaves no workspace with id "notes". The
        // selection should then fall back to the first workspace, "shop".
        server.Workspaces = FakeServer.Shop.Replace("\"notes\"", "\"other\"");
        window.Click(window.Find<Button>("ReloadButton"));
        await Ui.Until(() => window.ViewModel!.Sidebar.SelectedWorkspace?.Id == "shop");
    }

    [AvaloniaFact]
    public void The_toggle_collapses_the_sidebar_to_avatars_and_back_with_one_selection()
    {
        var window = Ui.Open(new FakeServer());
        var expanded = window.Find<ScrollViewer>("WorkspaceListExpanded");
        var collapsed = window.Find<ScrollViewer>("WorkspaceListCollapsed");

        window.Click(window.Find<Button>("SidebarToggle"));
        Assert.Equal((false, true), (expanded.IsVisible, collapsed.IsVisible));
        // Avatars show the first two letters of each name in upper case: "shop" gives SH and
        // "notes" gives NO.
        Assert.Equal(["SH", "NO"], collapsed.GetVisualDescendants().OfType<TextBlock>().Select(text => text.Text));
        var collapsedWidth = window.Find<Border>("SidebarRail").Bounds.Width;
        window.ClickItem("WorkspaceListCollapsed", 1);

        window.Click(window.Find<Button>("SidebarToggle"));
        Assert.Equal((true, false), (expanded.IsVisible, collapsed.IsVisible));
        // The rail width is compared with the collapsed width taken earlier. The expanded rail
        // must be more than 100 wider.
        Assert.True(window.Find<Border>("SidebarRail").Bounds.Width > collapsedWidth + 100);
        // The item picked in the collapsed list must be the one selected in the expanded list, so
        // both lists share one selection.
        Assert.Equal(window.ViewModel!.Sidebar.Workspaces[1], window.List("WorkspaceListExpanded").SelectedItem);
    }
}
