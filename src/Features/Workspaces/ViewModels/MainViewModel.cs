using System.Reactive;
using AgentUp.Desktop.Features.Applications.ViewModels;
using AgentUp.Desktop.Features.Ports.ViewModels;
using AgentUp.Desktop.Services;
using ReactiveUI;

namespace AgentUp.Desktop.Features.Workspaces.ViewModels;

// The window's view model: the sidebar, the selected workspace's applications, the selected
// application's sub tabs and what the content area shows for the selected sub tab.
public sealed class MainViewModel : ReactiveObject
{
    private IReadOnlyList<SubTabViewModel> subTabs = [];
    private SubTabViewModel? selectedSubTab;
    private string addressBarUrl = "";

    public MainViewModel(AgentUpClient client)
    {
        Sidebar = new WorkspaceListViewModel(client);
        Console = new ConsoleViewModel(client);
        NavigateAddressCommand = ReactiveCommand.Create(NavigateAddress);
        BrowserBackCommand = ReactiveCommand.Create(() => { });
        BrowserForwardCommand = ReactiveCommand.Create(() => { });
        BrowserReloadCommand = ReactiveCommand.Create(() => { });

        Sidebar.WhenAnyValue(sidebar => sidebar.SelectedWorkspace)
            .Subscribe(workspace => Applications.Applications = workspace?.Applications ?? []);
        Applications.WhenAnyValue(list => list.SelectedApplication).Subscribe(ShowSubTabs);
        this.WhenAnyValue(main => main.SelectedSubTab).Subscribe(ShowSubTab);
    }

    public WorkspaceListViewModel Sidebar { get; }

    public ApplicationListViewModel Applications { get; } = new();

    public ConsoleViewModel Console { get; }

    public IReadOnlyList<SubTabViewModel> SubTabs
    {
        get => subTabs;
        private set => this.RaiseAndSetIfChanged(ref subTabs, value);
    }

    public SubTabViewModel? SelectedSubTab
    {
        get => selectedSubTab;
        set
        {
            this.RaiseAndSetIfChanged(ref selectedSubTab, value);
            this.RaisePropertyChanged(nameof(ShowConsole));
            this.RaisePropertyChanged(nameof(ShowPortView));
            this.RaisePropertyChanged(nameof(ShowTcpInfo));
        }
    }

    public bool ShowConsole => SelectedSubTab is ConsoleSubTabViewModel;

    public bool ShowPortView => SelectedSubTab is PortSubTabViewModel { IsHttp: true };

    public bool ShowTcpInfo => SelectedSubTab is PortSubTabViewModel { IsHttp: false };

    public string AddressBarUrl
    {
        get => addressBarUrl;
        set => this.RaiseAndSetIfChanged(ref addressBarUrl, value);
    }

    // The browser view belongs to the window: it goes where this command answers, and goes
    // back, forward or reloads when the matching command runs.
    public ReactiveCommand<Unit, Uri?> NavigateAddressCommand { get; }

    public ReactiveCommand<Unit, Unit> BrowserBackCommand { get; }

    public ReactiveCommand<Unit, Unit> BrowserForwardCommand { get; }

    public ReactiveCommand<Unit, Unit> BrowserReloadCommand { get; }

    private void ShowSubTabs(ApplicationViewModel? application)
    {
        SubTabs = application is null
            ? []
            : [new ConsoleSubTabViewModel(), .. application.Ports.Select(port => new PortSubTabViewModel(port))];
        SelectedSubTab = SubTabs.FirstOrDefault();
    }

    private void ShowSubTab(SubTabViewModel? tab)
    {
        if (tab is ConsoleSubTabViewModel && Applications.SelectedApplication is { } application)
            _ = Console.ShowAsync(application);
        else if (tab is PortSubTabViewModel { IsHttp: true } port)
        {
            AddressBarUrl = port.Url;
            NavigateAddressCommand.Execute().Subscribe();
        }
    }

    // A blank address goes nowhere; one without a scheme is taken as http.
    private Uri? NavigateAddress()
    {
        var address = AddressBarUrl.Trim();
        if (address.Length == 0)
            return null;
        if (!address.Contains("://"))
            address = "http://" + address;
        AddressBarUrl = address;
        return Uri.TryCreate(address, UriKind.Absolute, out var uri) ? uri : null;
    }
}
