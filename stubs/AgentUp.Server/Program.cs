// A stand-in for the Agent-Up server, to run the desktop client against: it answers the two calls
// of shared/server-api.md for the workspace folders named on its command line, and runs their
// applications' commands to gather their console output.
using System.Diagnostics;
using System.Text.Json;

var builder = WebApplication.CreateBuilder(args);
if (builder.Configuration["urls"] is null)
    builder.WebHost.UseUrls("http://127.0.0.1:7780");
var app = builder.Build();

// Each argument that is not an option (or an option's value) is a registered workspace folder.
var folders = new List<string>();
for (var i = 0; i < args.Length; i++)
{
    if (args[i].StartsWith("--"))
        i += args[i].Contains('=') ? 0 : 1;
    else
        folders.Add(Path.GetFullPath(args[i]));
}

var workspaces = folders.Select(folder => new Workspace(folder)).ToList();
foreach (var workspace in workspaces)
    workspace.Start();
app.Lifetime.ApplicationStopping.Register(() => workspaces.ForEach(workspace => workspace.Stop()));

app.MapGet("/api/workspaces", () => workspaces.Select(workspace => new
{
    id = workspace.Id,
    name = workspace.Id,
    applications = workspace.Applications.Select(application => new
    {
        name = application.Config.Name,
        ports = application.Config.Ports ?? []
    })
}));

app.MapGet("/api/workspaces/{id}/applications/{name}/console", (string id, string name) =>
    workspaces.FirstOrDefault(workspace => workspace.Id == id)?.Applications
        .FirstOrDefault(application => application.Config.Name == name) is { } found
        ? Results.Ok(found.Lines())
        : Results.NotFound());

app.Run();

record PortConfig(int Port, string Protocol = "http");

record ApplicationConfig(string Name, string Command, List<PortConfig>? Ports);

record WorkspaceConfig(List<ApplicationConfig> Applications);

// A registered workspace folder and its applications, read from its agent-up.json.
class Workspace(string folder)
{
    public string Id { get; } = Path.GetFileName(folder.TrimEnd(Path.DirectorySeparatorChar));

    public List<RunningApplication> Applications { get; } = File.Exists(Path.Combine(folder, "agent-up.json"))
        ? JsonSerializer.Deserialize<WorkspaceConfig>(File.ReadAllText(Path.Combine(folder, "agent-up.json")),
              new JsonSerializerOptions(JsonSerializerDefaults.Web))!
          .Applications.Select(config => new RunningApplication(folder, config)).ToList()
        : [];

    public void Start() => Applications.ForEach(application => application.Start());

    public void Stop() => Applications.ForEach(application => application.Stop());
}

// An application's command, run with sh -c in its folder; every line it writes is kept in order.
class RunningApplication(string folder, ApplicationConfig config)
{
    private readonly List<string> lines = [];
    private readonly Process process = new()
    {
        StartInfo =
        {
            FileName = "sh",
            ArgumentList = { "-c", config.Command },
            WorkingDirectory = folder,
            RedirectStandardOutput = true,
            RedirectStandardError = true
        }
    };

    public ApplicationConfig Config => config;

    public List<string> Lines()
    {
        lock (lines)
            return [.. lines];
    }

    public void Start()
    {
        process.OutputDataReceived += Keep;
        process.ErrorDataReceived += Keep;
        process.Start();
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
    }

    public void Stop()
    {
        if (!process.HasExited)
            process.Kill(entireProcessTree: true);
    }

    private void Keep(object sender, DataReceivedEventArgs e)
    {
        if (e.Data is null)
            return;
        lock (lines)
            lines.Add(e.Data);
    }
}
