/*
 * Headless UI tests of the main window. One test follows start-up from the loading indicator and
 * the "Connecting" status to the workspace detail and "Online". The other drives the window's own
 * minimize, restore and close buttons, since the window has no system decorations.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;

namespace AgentUp.Desktop.Tests;

public class WindowTests
{
    [AvaloniaFact]
    public async Task Start_shows_connecting_then_the_workspaces_online()
    {
        // Gate stays unset at first, so the test can check the loading state before it calls
        // SetResult and then waits for "Online".
        var server = new FakeServer { Gate = new TaskCompletionSource() };
        var window = Ui.Open(server);

        Assert.Equal("Agent-Up", window.Title);
        Assert.Equal(WindowDecorations.None, window.WindowDecorations);
        Assert.Equal(["LoadingIndicator"], window.MainStates());
        Assert.Equal("Connecting", window.Find<TextBlock>("ServerStatusText").Text);

        server.Gate.SetResult();
        await Ui.Until(() => window.Find<TextBlock>("ServerStatusText").Text == "Online");
        Assert.Equal(["WorkspaceDetail"], window.MainStates());
    }

    [AvaloniaFact]
    public void Window_buttons_minimize_maximize_restore_and_close()
    {
        var window = Ui.Open(new FakeServer());
        var closed = false;
        window.Closed += (_, _) => closed = true;

        window.Click(window.Find<Button>("MinimizeWindowButton"));
        Assert.Equal(WindowState.Minimized, window.WindowState);
        // The window is set back to Normal by hand, so the restore button toggles from Normal:
        // first to Maximized, then back.
        window.WindowState = WindowState.Normal;
        window.Click(window.Find<Button>("RestoreWindowButton"));
        Assert.Equal(WindowState.Maximized, window.WindowState);
        window.Click(window.Find<Button>("RestoreWindowButton"));
        Assert.Equal(WindowState.Normal, window.WindowState);
        window.Click(window.Find<Button>("CloseWindowButton"));
        Assert.True(closed);
    }
}
