using System.Net;
using System.Text;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Input;
using Avalonia.Threading;
using AgentUp.Desktop.Features.Workspaces.Views;
using AgentUp.Desktop.Services;

namespace AgentUp.Desktop.Tests;

// Answers the client's calls inside the test as the Agent-Up server would: the workspace list,
// console output by path (404 for any other path), or a refused connection while Down.
public sealed class FakeServer : HttpMessageHandler
{
    public const string Shop = """
        [ { "id": "shop", "name": "shop", "applications": [
              { "name": "web", "ports": [ { "port": 8000, "protocol": "http" }, { "port": 6390, "protocol": "tcp" } ] },
              { "name": "cache", "ports": [] } ] },
          { "id": "notes", "name": "notes", "applications": [] } ]
        """;

    public string Workspaces { get; set; } = Shop;

    public Dictionary<string, string> Consoles { get; } = [];

    public bool Down { get; set; }

    // While set, every answer waits for it.
    public TaskCompletionSource? Gate { get; set; }

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        if (Gate is not null)
            await Gate.Task;
        if (Down)
            throw new HttpRequestException("Connection refused");
        var path = request.RequestUri!.AbsolutePath;
        var body = path == "/api/workspaces" ? Workspaces : Consoles.GetValueOrDefault(path);
        return body is null
            ? new HttpResponseMessage(HttpStatusCode.NotFound)
            : new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(body, Encoding.UTF8, "application/json") };
    }
}

// Opens the window the program's way over a FakeServer, and uses it as a person would.
public static class Ui
{
    public static MainWindow Open(FakeServer server)
    {
        var window = App.CreateMainWindow(new AgentUpClient(new HttpClient(server) { BaseAddress = new Uri("http://agent-up.test") }));
        window.Show();
        Settle();
        return window;
    }

    public static void Settle()
    {
        Dispatcher.UIThread.RunJobs();
        AvaloniaHeadlessPlatform.ForceRenderTimerTick();
        Dispatcher.UIThread.RunJobs();
    }

    public static async Task Until(Func<bool> condition)
    {
        for (var i = 0; i < 300 && !condition(); i++)
        {
            Settle();
            await Task.Delay(10);
        }
        Assert.True(condition());
    }

    public static T Find<T>(this Window window, string name) where T : Control => window.FindControl<T>(name)!;

    public static void Click(this Window window, Control control)
    {
        var point = control.TranslatePoint(new Point(control.Bounds.Width / 2, control.Bounds.Height / 2), window)!.Value;
        window.MouseDown(point, MouseButton.Left);
        window.MouseUp(point, MouseButton.Left);
        Settle();
    }

    // The list by its name, or the list inside the named ScrollViewer.
    public static ListBox List(this Window window, string name) =>
        window.Find<Control>(name) as ListBox ?? (ListBox)window.Find<ScrollViewer>(name).Content!;

    public static void ClickItem(this Window window, string listName, int index) =>
        window.Click(window.List(listName).ContainerFromIndex(index)!);

    // Which of the main area's four overlapping states show.
    public static string[] MainStates(this Window window) =>
        new[] { "LoadingIndicator", "ErrorPanel", "EmptyState", "WorkspaceDetail" }
            .Where(name => window.Find<Control>(name).IsVisible).ToArray();
}
