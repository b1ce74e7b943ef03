using System.Collections.ObjectModel;
using System.Reactive;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using AgentUp.Desktop.Services;
using ReactiveUI;

namespace AgentUp.Desktop.Features.Workspaces.ViewModels;

// The sidebar: the server's workspaces, the server status and the sidebar's width.
public sealed class WorkspaceListViewModel : ReactiveObject
{
    private readonly AgentUpClient client;
    private WorkspaceItemViewModel? selectedWorkspace;
    private bool isLoading;
    private string? errorMessage;
    private string serverStatusText = "Offline";
    private bool isExpanded = true;

    public WorkspaceListViewModel(AgentUpClient client)
    {
        this.client = client;
        RefreshCommand = ReactiveCommand.CreateFromTask(LoadAsync);
        ToggleCommand = ReactiveCommand.Create(() => { IsExpanded = !IsExpanded; });
    }

    public ObservableCollection<WorkspaceItemViewModel> Workspaces { get; } = [];

    public WorkspaceItemViewModel? SelectedWorkspace
    {
        get => selectedWorkspace;
        set => this.RaiseAndSetIfChanged(ref selectedWorkspace, value);
    }

    public bool IsLoading
    {
        get => isLoading;
        private set => this.RaiseAndSetIfChanged(ref isLoading, value);
    }

    public string? ErrorMessage
    {
        get => errorMessage;
        private set => this.RaiseAndSetIfChanged(ref errorMessage, value);
    }

    public bool ShowEmptyState => !IsLoading && ErrorMessage is null && Workspaces.Count == 0;

    public string ServerStatusText
    {
        get => serverStatusText;
        private set
        {
            this.RaiseAndSetIfChanged(ref serverStatusText, value);
            this.RaisePropertyChanged(nameof(ServerStatusColor));
        }
    }

    public IBrush ServerStatusColor => new ImmutableSolidColorBrush(ServerStatusText switch
    {
        "Online" => 0xFF35A98Bu,
        "Connecting" => 0xFFE0B04Au,
        _ => 0xFFE48989u
    });

    public bool IsExpanded
    {
        get => isExpanded;
        private set
        {
            this.RaiseAndSetIfChanged(ref isExpanded, value);
            this.RaisePropertyChanged(nameof(IsCollapsed));
            this.RaisePropertyChanged(nameof(Width));
        }
    }

    public bool IsCollapsed => !IsExpanded;

    public double Width => IsExpanded ? 240 : 64;

    public ReactiveCommand<Unit, Unit> RefreshCommand { get; }

    public ReactiveCommand<Unit, Unit> ToggleCommand { get; }

    // Loading, error, empty state and detail overlap in the window, so while loading nothing is
    // selected and no error is set: exactly one of the four shows at any time.
    private async Task LoadAsync()
    {
        var selectedId = SelectedWorkspace?.Id;
        SelectedWorkspace = null;
        ErrorMessage = null;
        IsLoading = true;
        ServerStatusText = "Connecting";
        this.RaisePropertyChanged(nameof(ShowEmptyState));
        try
        {
            var workspaces = await client.GetWorkspacesAsync();
            Workspaces.Clear();
            foreach (var workspace in workspaces)
                Workspaces.Add(new WorkspaceItemViewModel(workspace));
            SelectedWorkspace = Workspaces.FirstOrDefault(w => w.Id == selectedId) ?? Workspaces.FirstOrDefault();
            ServerStatusText = "Online";
        }
        catch (Exception e)
        {
            Workspaces.Clear();
            ErrorMessage = $"Could not reach the Agent-Up server: {e.Message}";
            ServerStatusText = "Offline";
        }
        IsLoading = false;
        this.RaisePropertyChanged(nameof(ShowEmptyState));
    }
}
