using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using AgentUp.Desktop.Features.Workspaces.Views;

namespace AgentUp.Desktop.Tests;

public class BrowserTests
{
    private static (MainWindow Window, List<Uri?> Targets) OpenOnHttpPort()
    {
        var window = Ui.Open(new FakeServer());
        var targets = new List<Uri?>();
        window.ViewModel!.NavigateAddressCommand.Subscribe(targets.Add);
        window.ClickItem("SubNavBar", 1);
        return (window, targets);
    }

    [AvaloniaFact]
    public void An_http_port_opens_in_the_browser_view_or_the_banner_says_why_not()
    {
        var (window, targets) = OpenOnHttpPort();

        Assert.Equal([new Uri("http://localhost:8000/")], targets);
        Assert.Equal("http://localhost:8000/", window.Find<TextBox>("AddressBar").Text);
        Assert.True(window.Find<Border>("AddressNavBar").IsVisible);
        var browser = Assert.Single(window.Find<Panel>("PortPane").Children.OfType<NativeWebView>());
        var banner = window.Find<Border>("WebViewErrorBanner");
        Assert.NotEqual(browser.IsVisible, banner.IsVisible);
        Assert.Equal(banner.IsVisible, !string.IsNullOrEmpty(window.Find<TextBlock>("WebViewErrorText").Text));
    }

    [AvaloniaFact]
    public void Enter_goes_to_the_typed_address_with_http_added_and_a_blank_one_goes_nowhere()
    {
        var (window, targets) = OpenOnHttpPort();
        var addressBar = window.Find<TextBox>("AddressBar");
        window.Click(addressBar);

        addressBar.Text = "  localhost:9000/about ";
        window.KeyPress(Key.Enter, RawInputModifiers.None, PhysicalKey.Enter, null);
        Assert.Equal("http://localhost:9000/about", addressBar.Text);

        addressBar.Text = "   ";
        window.KeyPress(Key.Enter, RawInputModifiers.None, PhysicalKey.Enter, null);
        Assert.Equal("   ", addressBar.Text);
        Assert.Equal([new Uri("http://localhost:8000/"), new Uri("http://localhost:9000/about"), null], targets);
    }

    [AvaloniaFact]
    public void Back_forward_and_reload_run_their_commands()
    {
        var (window, _) = OpenOnHttpPort();
        var pressed = new List<string>();
        window.ViewModel!.BrowserBackCommand.Subscribe(_ => pressed.Add("back"));
        window.ViewModel!.BrowserForwardCommand.Subscribe(_ => pressed.Add("forward"));
        window.ViewModel!.BrowserReloadCommand.Subscribe(_ => pressed.Add("reload"));

        window.Click(window.Find<Button>("BrowserBackButton"));
        window.Click(window.Find<Button>("BrowserForwardButton"));
        window.Click(window.Find<Button>("BrowserReloadButton"));
        Assert.Equal(["back", "forward", "reload"], pressed);
    }

    [AvaloniaFact]
    public void A_press_outside_the_focused_address_bar_moves_the_focus_to_FocusSink()
    {
        var (window, _) = OpenOnHttpPort();
        var addressBar = window.Find<TextBox>("AddressBar");

        window.Click(addressBar);
        window.Click(addressBar);
        Assert.True(addressBar.IsFocused);

        window.Click(window.Find<ListBox>("ApplicationTabs"));
        Assert.True(window.Find<Control>("FocusSink").IsFocused);
    }
}
