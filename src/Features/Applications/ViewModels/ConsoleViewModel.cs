using AgentUp.Desktop.Services;
using ReactiveUI;

namespace AgentUp.Desktop.Features.Applications.ViewModels;

// The console output of the application whose Console sub tab is shown.
public sealed class ConsoleViewModel(AgentUpClient client) : ReactiveObject
{
    private IReadOnlyList<string> lines = [];
    private ApplicationViewModel? shown;

    public IReadOnlyList<string> Lines
    {
        get => lines;
        private set => this.RaiseAndSetIfChanged(ref lines, value);
    }

    // Fetches the application's output; a failed fetch leaves the lines empty. An answer that
    // arrives after another application was shown is dropped.
    public async Task ShowAsync(ApplicationViewModel application)
    {
        shown = application;
        Lines = [];
        try
        {
            var fetched = await client.GetConsoleAsync(application.WorkspaceId, application.Name);
            if (shown == application)
                Lines = fetched;
        }
        catch (Exception)
        {
        }
    }
}
