using AgentUp.Desktop.Features.Applications.ViewModels;
using AgentUp.Desktop.Services;

namespace AgentUp.Desktop.Features.Workspaces.ViewModels;

// One workspace of the server, as the sidebar lists it.
public sealed class WorkspaceItemViewModel(WorkspaceInfo workspace)
{
    public string Id => workspace.Id;

    public string Name => workspace.Name;

    // The collapsed rail shows these in place of the name: the first letters of the first two
    // words of the name, else its first two letters.
    public string Initials
    {
        get
        {
            var words = Name.Split([' ', '-', '_', '.'], StringSplitOptions.RemoveEmptyEntries);
            var initials = words.Length > 1 ? $"{words[0][0]}{words[1][0]}" : new string(Name.Take(2).ToArray());
            return initials.ToUpperInvariant();
        }
    }

    public IReadOnlyList<ApplicationViewModel> Applications { get; } =
        workspace.Applications.Select(application => new ApplicationViewModel(workspace.Id, application)).ToList();
}
