using System.Net.Http.Json;
using System.Text.Json;

namespace AgentUp.Desktop.Services;

public sealed record PortInfo(int Port, string Protocol);

public sealed record ApplicationInfo(string Name, IReadOnlyList<PortInfo> Ports);

public sealed record WorkspaceInfo(string Id, string Name, IReadOnlyList<ApplicationInfo> Applications);

// Talks to the Agent-Up server as shared/server-api.md describes.
public sealed class AgentUpClient(HttpClient http)
{
    public const string DefaultServer = "http://127.0.0.1:7780";

    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

    // The server's address comes from AGENT_UP_SERVER, else the default above.
    public static AgentUpClient FromEnvironment() => new(new HttpClient
    {
        BaseAddress = new Uri(Environment.GetEnvironmentVariable("AGENT_UP_SERVER") ?? DefaultServer)
    });

    public async Task<IReadOnlyList<WorkspaceInfo>> GetWorkspacesAsync() =>
        await http.GetFromJsonAsync<List<WorkspaceInfo>>("/api/workspaces", Json)
        ?? throw new JsonException("The server answered null instead of a workspace list.");

    public async Task<IReadOnlyList<string>> GetConsoleAsync(string workspaceId, string application) =>
        await http.GetFromJsonAsync<List<string>>(
            $"/api/workspaces/{Uri.EscapeDataString(workspaceId)}/applications/{Uri.EscapeDataString(application)}/console", Json)
        ?? [];
}
