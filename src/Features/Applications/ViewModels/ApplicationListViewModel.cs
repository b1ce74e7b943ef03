using ReactiveUI;

namespace AgentUp.Desktop.Features.Applications.ViewModels;

// The selected workspace's applications; setting them selects the first, or none.
public sealed class ApplicationListViewModel : ReactiveObject
{
    private IReadOnlyList<ApplicationViewModel> applications = [];
    private ApplicationViewModel? selectedApplication;

    public IReadOnlyList<ApplicationViewModel> Applications
    {
        get => applications;
        set
        {
            this.RaiseAndSetIfChanged(ref applications, value);
            SelectedApplication = value.FirstOrDefault();
        }
    }

    public ApplicationViewModel? SelectedApplication
    {
        get => selectedApplication;
        set => this.RaiseAndSetIfChanged(ref selectedApplication, value);
    }
}
