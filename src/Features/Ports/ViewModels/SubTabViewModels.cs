using AgentUp.Desktop.Services;

namespace AgentUp.Desktop.Features.Ports.ViewModels;

// A sub tab of the selected application; the sub tab views show its label.
public abstract class SubTabViewModel(string label)
{
    public string Label => label;
}

public sealed class ConsoleSubTabViewModel() : SubTabViewModel("Console");

public sealed class PortSubTabViewModel(PortInfo port) : SubTabViewModel(port.Port.ToString())
{
    public bool IsHttp => port.Protocol == "http";

    public string Url => $"http://localhost:{port.Port}/";
}
