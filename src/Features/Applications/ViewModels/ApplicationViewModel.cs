using AgentUp.Desktop.Services;

namespace AgentUp.Desktop.Features.Applications.ViewModels;

// One application of a workspace, shown as a tab.
public sealed class ApplicationViewModel(string workspaceId, ApplicationInfo application)
{
    public string WorkspaceId => workspaceId;

    public string Name => application.Name;

    public IReadOnlyList<PortInfo> Ports => application.Ports;
}
