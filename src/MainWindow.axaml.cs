/*
 * Builds the whole main window in code: an undecorated frame with its own title bar, a sidebar
 * that switches between a full workspace list and a compact avatar list, and a main area that
 * overlays loading, error, empty and workspace-detail views. BuildLayout creates the controls from
 * the leaves upward, binds most of them through reflection paths on the window's DataContext
 * (Sidebar.*, Applications.* and bare properties such as ShowConsole), and calls AddStyles so that
 * class-tagged Borders and TextBlocks get their sizes and their hover and selected colours.
 * Controls passed through the local Named helper are collected in one NameScope, which is attached
 * to the window and sealed only after the tree is assigned to Content. Which overlapping pane
 * shows is decided only by bound flags and the null or empty converters, not by any logic here.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.ReactiveUI;
using Avalonia.Styling;
using AgentUp.Desktop.Features.Applications.ViewModels;
using AgentUp.Desktop.Features.Ports.ViewModels;
using AgentUp.Desktop.Features.Workspaces.ViewModels;

namespace AgentUp.Desktop.Features.Workspaces.Views;

public partial class MainWindow : ReactiveWindow<MainViewModel>
{
    /// <summary>
    /// Wraps a packed ARGB value in an immutable brush. An immutable brush cannot be changed, so
    /// one instance can be handed to several controls and style setters.
    /// </summary>
    private static IBrush Solid(uint argb) => new ImmutableSolidColorBrush(argb);

    /// <summary>
    /// Creates each leaf control first and then nests it into its containers, so every variable is
    /// fully set up before it is placed. The root is assigned to Content only near the end, and the
    /// name scope is attached and sealed after that.
    /// </summary>
    private void BuildLayout()
    {
        // Collects every element passed through Named. It is attached to the window at the end, so
        // names such as "AddressBar" or "WebViewErrorBanner" can be looked up from the window.
        var names = new NameScope();

        // Sets the element's Name, registers it in the scope under the same string and returns it,
        // so it can be used inline inside object initializers. Each name must be unique in this
        // scope, because NameScope refuses a second, different element under a name that is
        // already registered.
        T Named<T>(T element, string name) where T : StyledElement
        {
            element.Name = name;
            names.Register(name, element);
            return element;
        }

        // The window opens at 1100×700. The minimums below stop it from being resized to less than
        // 640×400.
        Width = 1100;
        Height = 700;
        MinWidth = 640;
        MinHeight = 400;
        Title = "Agent-Up";
        // With no system decorations there is no native title bar or frame. This method therefore
        // builds its own chrome row with drag handling and window buttons, and a 1 px outer border
        // on the root.
        WindowDecorations = WindowDecorations.None;
        Background = Solid(0xFF07110F);

        // These templates are registered on the window. The SubNavBar list below gets no
        // ItemTemplate, so any of its items of these two view-model types are drawn by these
        // factories. Each call builds a fresh view, and both template arguments are ignored.
        DataTemplates.Add(new FuncDataTemplate<ConsoleSubTabViewModel>((_, _) => BuildConsoleSubTabView()));
        DataTemplates.Add(new FuncDataTemplate<PortSubTabViewModel>((_, _) => BuildPortSubTabView()));

        // The styles go into this window's Styles, so they reach every descendant created below,
        // including list items generated from templates.
        AddStyles();

        // Title bar: sidebar tools and server status on the left, window buttons on the right.
        var sidebarToggle = Named(new Button
        {
            Content = new Border
            {
                Classes = { "titleToolButton" },
                Child = new TextBlock { Classes = { "chromeIcon" }, Text = "☰", FontSize = 16 }
            }
        }, "SidebarToggle");
        // The path is resolved by reflection against the DataContext at run time. A misspelled
        // path is not caught by the compiler; the button simply ends up with no command.
        sidebarToggle.Bind(Button.CommandProperty, new ReflectionBinding("Sidebar.ToggleCommand"));
        ToolTip.SetTip(sidebarToggle, "Toggle sidebar");

        // The reload tool binds the same Sidebar.RefreshCommand as the Retry button in the error
        // panel, so both start the same refresh.
        var reloadButton = Named(new Button
        {
            Content = new Border
            {
                Classes = { "titleToolButton" },
                Child = new TextBlock { Classes = { "chromeIcon" }, Text = "↺", FontSize = 15 }
            }
        }, "ReloadButton");
        reloadButton.Bind(Button.CommandProperty, new ReflectionBinding("Sidebar.RefreshCommand"));
        ToolTip.SetTip(reloadButton, "Reload workspaces");

        // The dot is 9×9 with a corner radius of 5, which is more than half its side (4.5), so it
        // draws as a circle. Its fill comes only from the binding below.
        var statusDot = new Border
        {
            Width = 9,
            Height = 9,
            CornerRadius = new CornerRadius(5),
            VerticalAlignment = VerticalAlignment.Center
        };
        // The dot's fill and the badge's outline both read Sidebar.ServerStatusColor, so one
        // property change recolours both. The bound value has to be usable as a brush for
        // Background and BorderBrush.
        statusDot.Bind(Border.BackgroundProperty, new ReflectionBinding("Sidebar.ServerStatusColor"));

        var serverStatusText = Named(new TextBlock
        {
            Foreground = Solid(0xFFF5FBF7),
            FontSize = 11,
            FontWeight = FontWeight.Bold
        }, "ServerStatusText");
        serverStatusText.Bind(TextBlock.TextProperty, new ReflectionBinding("Sidebar.ServerStatusText"));

        // A corner radius of 999 is far more than half the badge's height, so both ends stay fully
        // round whatever the width of the status text.
        var serverStatusBadge = Named(new Border
        {
            Margin = new Thickness(6, 0, 0, 0),
            Padding = new Thickness(12, 5),
            CornerRadius = new CornerRadius(999),
            BorderThickness = new Thickness(1),
            Background = Solid(0xFF091613),
            VerticalAlignment = VerticalAlignment.Center,
            Child = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 8,
                Children = { statusDot, serverStatusText }
            }
        }, "ServerStatusBadge");
        serverStatusBadge.Bind(Border.BorderBrushProperty, new ReflectionBinding("Sidebar.ServerStatusColor"));

        var leftTools = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 4,
            Margin = new Thickness(10, 0, 0, 0),
            VerticalAlignment = VerticalAlignment.Center,
            Children = { sidebarToggle, reloadButton, serverStatusBadge }
        };
        // The title grid uses "Auto,*,Auto": the tools sit in the first Auto column, the title in
        // the star column and the window buttons in the last.
        Grid.SetColumn(leftTools, 0);

        var titleText = new TextBlock
        {
            Text = "Agent-Up",
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            Foreground = Solid(0xFFF5FBF7),
            FontSize = 13,
            FontWeight = FontWeight.Bold
        };
        // The title is centred within the middle star column, which is the space left between the
        // two side groups, not within the whole window. For example, with a 200 px tool group and
        // 138 px of window buttons (3 × 46), the middle column runs from 200 to W−138, so its
        // centre is W/2 + 31. The title therefore sits 31 px right of the window's centre.
        Grid.SetColumn(titleText, 1);

        var minimizeButton = Named(new Button
        {
            Content = new Border
            {
                Classes = { "chromeButton" },
                Child = new TextBlock { Classes = { "chromeIcon", "chromeMinimizeIcon" }, Text = "─" }
            }
        }, "MinimizeWindowButton");
        // Unlike the title tools, the three window buttons call Click handlers on this window
        // rather than view-model commands.
        minimizeButton.Click += OnMinimizeWindowClicked;
        ToolTip.SetTip(minimizeButton, "Minimize");

        var restoreButton = Named(new Button
        {
            Content = new Border
            {
                Classes = { "chromeButton" },
                Child = new TextBlock { Classes = { "chromeIcon", "chromeRestoreIcon" }, Text = "□" }
            }
        }, "RestoreWindowButton");
        restoreButton.Click += OnRestoreWindowClicked;
        ToolTip.SetTip(restoreButton, "Restore");

        // The close Border carries both chromeButton and chromeClose, so both hover styles match
        // it. The chromeClose rule is added later in AddStyles, so its colour wins.
        var closeButton = Named(new Button
        {
            Content = new Border
            {
                Classes = { "chromeButton", "chromeClose" },
                Child = new TextBlock { Classes = { "chromeIcon", "chromeCloseIcon" }, Text = "×" }
            }
        }, "CloseWindowButton");
        closeButton.Click += OnCloseWindowClicked;
        ToolTip.SetTip(closeButton, "Close");

        var windowButtons = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            HorizontalAlignment = HorizontalAlignment.Right,
            VerticalAlignment = VerticalAlignment.Center,
            Children = { minimizeButton, restoreButton, closeButton }
        };
        Grid.SetColumn(windowButtons, 2);

        // The chrome Border has a Background while its Grid does not. Presses in the empty gaps
        // between the groups therefore hit the Border rather than passing through.
        var windowChrome = Named(new Border
        {
            Background = Solid(0xFF07110F),
            Child = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto"),
                Children = { leftTools, titleText, windowButtons }
            }
        }, "WindowChrome");
        Grid.SetRow(windowChrome, 0);
        // Button marks its own pointer presses as handled. A handler attached with += therefore
        // sees only presses that start on the chrome itself, not on the buttons.
        windowChrome.PointerPressed += OnWindowChromePointerPressed;

        // Sidebar with the workspace list, expanded and collapsed.
        var sidebarRail = Named(new Border
        {
            Background = Solid(0xFF09110F),
            BorderBrush = Solid(0xFF13241F),
            BorderThickness = new Thickness(0, 0, 1, 0)
        }, "SidebarRail");
        Grid.SetColumn(sidebarRail, 0);
        // The rail's width comes only from Sidebar.Width. The header and the two list viewers
        // switch on IsExpanded and IsCollapsed, which the view model has to keep consistent with
        // that width.
        sidebarRail.Bind(WidthProperty, new ReflectionBinding("Sidebar.Width"));

        var workspacesHeader = new Border
        {
            Padding = new Thickness(16, 12, 16, 6),
            Child = new TextBlock
            {
                Text = "Workspaces",
                Foreground = Solid(0xFF70B099),
                FontSize = 11,
                FontWeight = FontWeight.Bold,
                VerticalAlignment = VerticalAlignment.Center
            }
        };
        DockPanel.SetDock(workspacesHeader, Dock.Top);
        // The "Workspaces" header shows only when the sidebar is expanded. In collapsed mode the
        // 14 px spacer below takes its place at the top.
        workspacesHeader.Bind(IsVisibleProperty, new ReflectionBinding("Sidebar.IsExpanded"));

        var collapsedSpacer = new Border { Height = 14 };
        DockPanel.SetDock(collapsedSpacer, Dock.Top);
        collapsedSpacer.Bind(IsVisibleProperty, new ReflectionBinding("Sidebar.IsCollapsed"));

        // Entries use BuildWorkspaceEntryView through a template typed to WorkspaceItemViewModel.
        // Items of any other type fall back to the default presentation.
        var expandedList = new ListBox
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            ItemsPanel = new FuncTemplate<Panel?>(BuildWorkspaceListItemsPanel),
            ItemTemplate = new FuncDataTemplate<WorkspaceItemViewModel>((_, _) => BuildWorkspaceEntryView())
        };
        // The binding's Source is the rail itself, not the DataContext, so the list takes the
        // rail's measured width as it changes between modes. Horizontal scrolling is disabled on
        // the viewer, so entries lay out in exactly that width.
        expandedList.Bind(WidthProperty, new ReflectionBinding("Bounds.Width") { Source = sidebarRail });
        expandedList.Bind(ItemsControl.ItemsSourceProperty, new ReflectionBinding("Sidebar.Workspaces"));
        // Both lists bind SelectedItem to the same Sidebar.SelectedWorkspace, so the selection
        // carries over when the sidebar switches between expanded and collapsed.
        expandedList.Bind(SelectingItemsControl.SelectedItemProperty, new ReflectionBinding("Sidebar.SelectedWorkspace"));

        var workspaceListExpanded = Named(new ScrollViewer
        {
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            Content = expandedList
        }, "WorkspaceListExpanded");
        workspaceListExpanded.Bind(IsVisibleProperty, new ReflectionBinding("Sidebar.IsExpanded"));

        // The collapsed list shows the same Sidebar.Workspaces items, drawn as avatars by
        // BuildWorkspaceAvatarView.
        var collapsedList = new ListBox
        {
            ItemTemplate = new FuncDataTemplate<WorkspaceItemViewModel>((_, _) => BuildWorkspaceAvatarView())
        };
        collapsedList.Bind(ItemsControl.ItemsSourceProperty, new ReflectionBinding("Sidebar.Workspaces"));
        collapsedList.Bind(SelectingItemsControl.SelectedItemProperty, new ReflectionBinding("Sidebar.SelectedWorkspace"));

        var workspaceListCollapsed = Named(new ScrollViewer
        {
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            Content = collapsedList
        }, "WorkspaceListCollapsed");
        workspaceListCollapsed.Bind(IsVisibleProperty, new ReflectionBinding("Sidebar.IsCollapsed"));

        // The header and the spacer are docked to the top first; the two list viewers take the
        // space left after them. Only one of each pair is visible at a time.
        sidebarRail.Child = new DockPanel
        {
            Children = { workspacesHeader, collapsedSpacer, workspaceListExpanded, workspaceListCollapsed }
        };

        // Main content: loading, error, empty state and the selected workspace.
        var loadingIndicator = Named(new TextBlock
        {
            Text = "Connecting to server…",
            Foreground = Solid(0xFF70B099),
            FontSize = 14,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        }, "LoadingIndicator");
        // The four main-area children share one Panel cell and nothing here hides one when another
        // appears. Which ones show depends only on the bound flags: IsLoading, ErrorMessage,
        // ShowEmptyState and SelectedWorkspace.
        loadingIndicator.Bind(IsVisibleProperty, new ReflectionBinding("Sidebar.IsLoading"));

        var errorText = new TextBlock
        {
            Foreground = Solid(0xFFE48989),
            FontSize = 13
        };
        errorText.Bind(TextBlock.TextProperty, new ReflectionBinding("Sidebar.ErrorMessage"));

        var retryButton = new Button
        {
            HorizontalAlignment = HorizontalAlignment.Center,
            Content = new Border
            {
                Background = Solid(0xFF17614F),
                CornerRadius = new CornerRadius(7),
                Padding = new Thickness(14, 7),
                Child = new TextBlock
                {
                    Text = "Retry",
                    Foreground = Solid(0xFFF5FBF7),
                    FontSize = 12
                }
            }
        };
        // Retry runs the same Sidebar.RefreshCommand as the title-bar reload button.
        retryButton.Bind(Button.CommandProperty, new ReflectionBinding("Sidebar.RefreshCommand"));

        var errorPanel = Named(new Panel
        {
            Children =
            {
                new Border
                {
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center,
                    Background = Solid(0xFF140F0F),
                    BorderBrush = Solid(0xFF552D2D),
                    BorderThickness = new Thickness(1),
                    CornerRadius = new CornerRadius(8),
                    Padding = new Thickness(24, 20),
                    Child = new StackPanel
                    {
                        Spacing = 14,
                        Children = { errorText, retryButton }
                    }
                }
            }
        }, "ErrorPanel");
        // IsNotNullOrEmpty hides the panel for null or "". Any other message shows it, including
        // one made only of spaces.
        errorPanel.Bind(IsVisibleProperty, new ReflectionBinding("Sidebar.ErrorMessage")
        {
            Converter = StringConverters.IsNotNullOrEmpty
        });

        var emptyState = Named(new StackPanel
        {
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            Spacing = 10,
            Children =
            {
                new TextBlock
                {
                    Text = "No workspaces registered",
                    Foreground = Solid(0xFF70B099),
                    FontSize = 16,
                    FontWeight = FontWeight.Medium,
                    HorizontalAlignment = HorizontalAlignment.Center
                },
                new TextBlock
                {
                    Text = "Run  agent-up register  in your project directory to get started.",
                    Foreground = Solid(0xFF596963),
                    FontSize = 12,
                    HorizontalAlignment = HorizontalAlignment.Center
                }
            }
        }, "EmptyState");
        // The empty state follows its own flag, Sidebar.ShowEmptyState, rather than being worked
        // out here from the workspace list.
        emptyState.Bind(IsVisibleProperty, new ReflectionBinding("Sidebar.ShowEmptyState"));

        // Workspace detail: application tabs, sub tabs, address bar and content.
        var applicationTabs = Named(new ListBox
        {
            ItemsPanel = new FuncTemplate<Panel?>(BuildApplicationTabsItemsPanel),
            ItemTemplate = new FuncDataTemplate<ApplicationViewModel>((_, _) => BuildApplicationTabView())
        }, "ApplicationTabs");
        // Applications.* paths also resolve on the window's DataContext. The tab bar shows
        // Applications.Applications, and selecting a tab writes back to SelectedApplication.
        applicationTabs.Bind(ItemsControl.ItemsSourceProperty, new ReflectionBinding("Applications.Applications"));
        applicationTabs.Bind(SelectingItemsControl.SelectedItemProperty, new ReflectionBinding("Applications.SelectedApplication"));
        // Both scroll bars are disabled on the list's built-in ScrollViewer. The items panel from
        // BuildApplicationTabsItemsPanel is measured to the visible width and cannot scroll.
        ScrollViewer.SetHorizontalScrollBarVisibility(applicationTabs, ScrollBarVisibility.Disabled);
        ScrollViewer.SetVerticalScrollBarVisibility(applicationTabs, ScrollBarVisibility.Disabled);

        var applicationTabsBar = new Border
        {
            Background = Solid(0xFF0C1C18),
            BorderBrush = Solid(0xFF173029),
            BorderThickness = new Thickness(0, 0, 0, 1),
            Child = applicationTabs
        };
        Grid.SetRow(applicationTabsBar, 0);

        var subNavBar = Named(new ListBox
        {
            ItemsPanel = new FuncTemplate<Panel?>(BuildSubNavBarItemsPanel)
        }, "SubNavBar");
        // Paths without a prefix (SubTabs, SelectedSubTab, AddressBarUrl, ShowPortView,
        // ShowConsole, ShowTcpInfo) resolve on the inherited DataContext itself, the same object
        // that exposes Sidebar and Applications. No element in this branch sets a DataContext of
        // its own.
        subNavBar.Bind(ItemsControl.ItemsSourceProperty, new ReflectionBinding("SubTabs"));
        subNavBar.Bind(SelectingItemsControl.SelectedItemProperty, new ReflectionBinding("SelectedSubTab"));
        ScrollViewer.SetHorizontalScrollBarVisibility(subNavBar, ScrollBarVisibility.Disabled);
        ScrollViewer.SetVerticalScrollBarVisibility(subNavBar, ScrollBarVisibility.Disabled);

        var subNavBarHost = new Border
        {
            Background = Solid(0xFF0A1714),
            BorderBrush = Solid(0xFF173029),
            BorderThickness = new Thickness(0, 0, 0, 1),
            Padding = new Thickness(14, 8),
            Child = subNavBar
        };
        Grid.SetRow(subNavBarHost, 1);
        // The sub-tab bar shows only while an application is selected. noAppsState uses IsNull on
        // the same path, so exactly one of the two is visible.
        subNavBarHost.Bind(IsVisibleProperty, new ReflectionBinding("Applications.SelectedApplication")
        {
            Converter = ObjectConverters.IsNotNull
        });

        // Builds one address-bar button: it names and registers the button, puts it in the given
        // column, binds its command by path and sets its tooltip. Columns 0–2 match the three Auto
        // columns of the "Auto,Auto,Auto,*" grid below; column 3 is left for the address box.
        Button BrowserButton(string name, string command, string tip, string glyph, double fontSize, int column)
        {
            var button = Named(new Button
            {
                Content = new Border
                {
                    Classes = { "browserButton" },
                    Child = new TextBlock
                    {
                        Text = glyph,
                        Foreground = Solid(0xFFDCDCE8),
                        FontSize = fontSize,
                        HorizontalAlignment = HorizontalAlignment.Center,
                        VerticalAlignment = VerticalAlignment.Center
                    }
                }
            }, name);
            Grid.SetColumn(button, column);
            button.Bind(Button.CommandProperty, new ReflectionBinding(command));
            ToolTip.SetTip(button, tip);
            return button;
        }

        // Command paths such as BrowserBackCommand have no prefix, so they bind on the DataContext
        // directly, like the address text.
        var backButton = BrowserButton("BrowserBackButton", "BrowserBackCommand", "Back", "‹", 18, 0);
        var forwardButton = BrowserButton("BrowserForwardButton", "BrowserForwardCommand", "Forward", "›", 18, 1);
        var browserReloadButton = BrowserButton("BrowserReloadButton", "BrowserReloadCommand", "Reload", "↺", 14, 2);

        var addressBar = Named(new TextBox
        {
            Classes = { "addressBar" },
            HorizontalAlignment = HorizontalAlignment.Stretch
        }, "AddressBar");
        Grid.SetColumn(addressBar, 3);
        // With TwoWay and PropertyChanged, every keystroke is pushed to AddressBarUrl rather than
        // waiting for focus to leave. The value is therefore current when Enter runs the navigate
        // command.
        addressBar.Bind(TextBox.TextProperty, new ReflectionBinding("AddressBarUrl")
        {
            Mode = BindingMode.TwoWay,
            UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
        });
        // A KeyBinding is not in the visual or logical tree and inherits no DataContext. Its
        // binding therefore uses the text box as Source and follows
        // DataContext.NavigateAddressCommand from there. While the box has no DataContext, the
        // command stays null and Enter does nothing.
        var navigateOnEnter = new KeyBinding { Gesture = KeyGesture.Parse("Enter") };
        navigateOnEnter.Bind(KeyBinding.CommandProperty, new ReflectionBinding("DataContext.NavigateAddressCommand") { Source = addressBar });
        addressBar.KeyBindings.Add(navigateOnEnter);

        var addressNavBar = Named(new Border
        {
            Background = Solid(0xFF091613),
            BorderBrush = Solid(0xFF173029),
            BorderThickness = new Thickness(0, 0, 0, 1),
            Padding = new Thickness(16, 7),
            Child = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("Auto,Auto,Auto,*"),
                ColumnSpacing = 6,
                Children = { backButton, forwardButton, browserReloadButton, addressBar }
            }
        }, "AddressNavBar");
        Grid.SetRow(addressNavBar, 2);
        // The address row and the port pane both follow ShowPortView, so they appear and disappear
        // together.
        addressNavBar.Bind(IsVisibleProperty, new ReflectionBinding("ShowPortView"));

        var noAppsState = new StackPanel
        {
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            Spacing = 8,
            Children =
            {
                new TextBlock
                {
                    Text = "No apps in this workspace",
                    Foreground = Solid(0xFF2E2E42),
                    FontSize = 14,
                    FontWeight = FontWeight.Medium,
                    HorizontalAlignment = HorizontalAlignment.Center
                },
                new TextBlock
                {
                    Text = "Add an agent-up.json with an applications list.",
                    Foreground = Solid(0xFF222230),
                    FontSize = 11,
                    HorizontalAlignment = HorizontalAlignment.Center
                }
            }
        };
        // This is the counterpart of the sub-tab bar's IsNotNull check on the same path.
        noAppsState.Bind(IsVisibleProperty, new ReflectionBinding("Applications.SelectedApplication")
        {
            Converter = ObjectConverters.IsNull
        });

        // A template typed to object matches every item, so each entry in Console.Lines, whatever
        // its type, is drawn by BuildConsoleLineView.
        var consoleOutput = Named(new ItemsControl
        {
            Margin = new Thickness(20, 14),
            ItemTemplate = new FuncDataTemplate<object>((_, _) => BuildConsoleLineView())
        }, "ConsoleOutput");
        consoleOutput.Bind(ItemsControl.ItemsSourceProperty, new ReflectionBinding("Console.Lines"));

        // Both scroll bars are Auto, so output wider or taller than the pane can be scrolled
        // instead of being cut off.
        var consolePane = Named(new ScrollViewer
        {
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
            Content = consoleOutput
        }, "ConsolePane");
        consolePane.Bind(IsVisibleProperty, new ReflectionBinding("ShowConsole"));

        var webViewErrorText = Named(new TextBlock
        {
            Foreground = Solid(0xFFE48989),
            FontSize = 13,
            TextWrapping = TextWrapping.Wrap,
            MaxWidth = 400
        }, "WebViewErrorText");

        // The banner starts hidden. This method binds neither it nor WebViewErrorText, so both can
        // be reached only through their registered names or direct references.
        var webViewErrorBanner = Named(new Border
        {
            IsVisible = false,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            Background = Solid(0xFF140F0F),
            BorderBrush = Solid(0xFF552D2D),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(8),
            Padding = new Thickness(24, 20),
            Child = webViewErrorText
        }, "WebViewErrorBanner");

        // PortPane holds only the error banner here. Its visibility follows ShowPortView, like the
        // address row.
        var portPane = Named(new Panel
        {
            Children = { webViewErrorBanner }
        }, "PortPane");
        portPane.Bind(IsVisibleProperty, new ReflectionBinding("ShowPortView"));

        var tcpInfo = new StackPanel
        {
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            Spacing = 8,
            Children =
            {
                new TextBlock
                {
                    Text = "TCP port",
                    Foreground = Solid(0xFF2E2E42),
                    FontSize = 14,
                    FontWeight = FontWeight.Medium,
                    HorizontalAlignment = HorizontalAlignment.Center
                },
                new TextBlock
                {
                    Text = "This port is not an HTTP service.",
                    Foreground = Solid(0xFF222230),
                    FontSize = 11,
                    HorizontalAlignment = HorizontalAlignment.Center
                }
            }
        };
        tcpInfo.Bind(IsVisibleProperty, new ReflectionBinding("ShowTcpInfo"));

        // The four panes overlap in one cell. The null check on SelectedApplication, ShowConsole,
        // ShowPortView and ShowTcpInfo decide which of them are visible.
        var contentHost = new Panel
        {
            Children = { noAppsState, consolePane, portPane, tcpInfo }
        };
        Grid.SetRow(contentHost, 3);

        // Rows "Auto,Auto,Auto,*": the tab bar, sub-tab bar and address bar each take their own
        // height, or none when hidden, and the content gets the rest.
        var workspaceDetail = Named(new Border
        {
            Child = new Grid
            {
                RowDefinitions = new RowDefinitions("Auto,Auto,Auto,*"),
                Children = { applicationTabsBar, subNavBarHost, addressNavBar, contentHost }
            }
        }, "WorkspaceDetail");
        // The whole detail view stays hidden while no workspace is selected, which leaves the
        // loading, error and empty views visible in that cell.
        workspaceDetail.Bind(IsVisibleProperty, new ReflectionBinding("Sidebar.SelectedWorkspace")
        {
            Converter = ObjectConverters.IsNotNull
        });

        var mainArea = new Border
        {
            Background = Solid(0xFF07110F),
            Child = new Panel
            {
                Children = { loadingIndicator, errorPanel, emptyState, workspaceDetail }
            }
        };
        Grid.SetColumn(mainArea, 1);

        // "Auto,*": the sidebar takes the width from its Sidebar.Width binding and the main area
        // fills the rest.
        var body = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*"),
            Children = { sidebarRail, mainArea }
        };
        Grid.SetRow(body, 1);

        // The element is 1×1, fully transparent, focusable but not hit-testable, so it can hold
        // keyboard focus without being seen or catching clicks. It defaults to row 0 and column 0.
        // windowChrome is added after it in the same row, so the chrome draws on top of it.
        var focusSink = Named(new Control
        {
            Width = 1,
            Height = 1,
            Opacity = 0,
            Focusable = true,
            IsHitTestVisible = false
        }, "FocusSink");

        // The root border draws the 1 px outline the missing system frame would otherwise give.
        // Rows "42,*" fix the title bar at 42 px: at the default 700 px height, 700 − 2 px of
        // border − 42 leaves 656 px for the body.
        Content = new Border
        {
            Background = Solid(0xFF07110F),
            BorderBrush = Solid(0xFF1F3B33),
            BorderThickness = new Thickness(1),
            Child = new Grid
            {
                RowDefinitions = new RowDefinitions("42,*"),
                Children = { focusSink, windowChrome, body }
            }
        };

        // The scope is attached only after the whole tree exists and then completed. Once
        // completed it accepts no further registrations, so every Named call has to come before
        // this point.
        NameScope.SetNameScope(this, names);
        names.Complete();
    }

    /// <summary>
    /// When two styles in this collection match the same element and set the same property, the
    /// later one wins; the hover, selected and close rules below rely on this ordering. Local
    /// values set in BuildLayout, such as FontSize = 16 on the sidebar toggle glyph, override these
    /// setters.
    /// </summary>
    private void AddStyles()
    {
        // This removes the theme's ListBox background, border and padding, so each list shows the
        // background of the Border it sits in.
        Styles.Add(new Style(x => x.OfType<ListBox>())
        {
            Setters =
            {
                new Setter(TemplatedControl.BackgroundProperty, Brushes.Transparent),
                new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(0)),
                new Setter(TemplatedControl.PaddingProperty, new Thickness(0)),
            }
        });
        // Items and their content stretch horizontally, so entry templates fill the list's width
        // instead of shrinking to their content.
        Styles.Add(new Style(x => x.OfType<ListBoxItem>())
        {
            Setters =
            {
                new Setter(TemplatedControl.PaddingProperty, new Thickness(0)),
                new Setter(TemplatedControl.BackgroundProperty, Brushes.Transparent),
                new Setter(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Stretch),
                new Setter(ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Stretch),
            }
        });
        // The presenter inside each item's template is stretched as well. Stretching only the item
        // would still leave the content laid out at its own size inside it.
        Styles.Add(new Style(x => x.OfType<ListBoxItem>().Template().OfType<ContentPresenter>())
        {
            Setters =
            {
                new Setter(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Stretch),
                new Setter(ContentPresenter.HorizontalContentAlignmentProperty, HorizontalAlignment.Stretch),
            }
        });
        // These three rules clear the theme's hover, selected and focus fill on the item
        // presenter. State colours then come only from the class-tagged Borders styled further
        // down (appTab, subTab, wsEntry, wsAvatar).
        Styles.Add(new Style(x => x.OfType<ListBoxItem>().Class(":pointerover").Template().OfType<ContentPresenter>())
        {
            Setters = { new Setter(ContentPresenter.BackgroundProperty, Brushes.Transparent) }
        });
        Styles.Add(new Style(x => x.OfType<ListBoxItem>().Class(":selected").Template().OfType<ContentPresenter>())
        {
            Setters = { new Setter(ContentPresenter.BackgroundProperty, Brushes.Transparent) }
        });
        Styles.Add(new Style(x => x.OfType<ListBoxItem>().Class(":focus").Template().OfType<ContentPresenter>())
        {
            Setters = { new Setter(ContentPresenter.BackgroundProperty, Brushes.Transparent) }
        });

        // Buttons lose the theme's background, border and padding and get a hand cursor. Their
        // visible shape is the Border inside each button's Content.
        Styles.Add(new Style(x => x.OfType<Button>())
        {
            Setters =
            {
                new Setter(TemplatedControl.BackgroundProperty, Brushes.Transparent),
                new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(0)),
                new Setter(TemplatedControl.PaddingProperty, new Thickness(0)),
                new Setter(InputElement.CursorProperty, new Cursor(StandardCursorType.Hand)),
            }
        });
        // The theme's hover and pressed fill on the button presenter are cleared, so only the
        // inner Border classes give feedback.
        Styles.Add(new Style(x => x.OfType<Button>().Class(":pointerover").Template().OfType<ContentPresenter>())
        {
            Setters = { new Setter(ContentPresenter.BackgroundProperty, Brushes.Transparent) }
        });
        Styles.Add(new Style(x => x.OfType<Button>().Class(":pressed").Template().OfType<ContentPresenter>())
        {
            Setters = { new Setter(ContentPresenter.BackgroundProperty, Brushes.Transparent) }
        });

        // Chrome buttons are fixed at 46×32 with square corners; the three of them take 138 px of
        // the title bar.
        Styles.Add(new Style(x => x.OfType<Border>().Class("chromeButton"))
        {
            Setters =
            {
                new Setter(Layoutable.WidthProperty, 46d),
                new Setter(Layoutable.HeightProperty, 32d),
                new Setter(Border.CornerRadiusProperty, new CornerRadius(0)),
                new Setter(Border.BackgroundProperty, Brushes.Transparent),
            }
        });
        // The hover colour is set on the inner Border and matched through the Button's
        // :pointerover state and the Descendant step of the selector.
        Styles.Add(new Style(x => x.OfType<Button>().Class(":pointerover").Descendant().OfType<Border>().Class("chromeButton"))
        {
            Setters = { new Setter(Border.BackgroundProperty, Solid(0xFF183A31)) }
        });
        // This rule also matches the close button's Border, which has chromeButton too. It comes
        // after the chromeButton hover rule, so its colour is the one shown.
        Styles.Add(new Style(x => x.OfType<Button>().Class(":pointerover").Descendant().OfType<Border>().Class("chromeClose"))
        {
            Setters = { new Setter(Border.BackgroundProperty, Solid(0xFFC42B1C)) }
        });

        // Base settings for every chrome glyph: fixed size and line height, centred in its Border.
        // The per-icon classes below adjust the individual glyphs.
        Styles.Add(new Style(x => x.OfType<TextBlock>().Class("chromeIcon"))
        {
            Setters =
            {
                new Setter(TextBlock.ForegroundProperty, Solid(0xFFF5FBF7)),
                new Setter(TextBlock.FontSizeProperty, 13d),
                new Setter(TextBlock.LineHeightProperty, 16d),
                new Setter(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Center),
                new Setter(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center),
            }
        });
        // This rule comes after chromeIcon, so for the minimize glyph it replaces the base values:
        // FontSize 13 becomes 15, and a 7 px top margin moves the glyph down.
        Styles.Add(new Style(x => x.OfType<TextBlock>().Class("chromeMinimizeIcon"))
        {
            Setters =
            {
                new Setter(TextBlock.FontSizeProperty, 15d),
                new Setter(TextBlock.LineHeightProperty, 15d),
                new Setter(Layoutable.MarginProperty, new Thickness(0, 7, 0, 0)),
            }
        });
        Styles.Add(new Style(x => x.OfType<TextBlock>().Class("chromeRestoreIcon"))
        {
            Setters =
            {
                new Setter(TextBlock.FontSizeProperty, 12d),
                new Setter(TextBlock.LineHeightProperty, 14d),
                new Setter(Layoutable.MarginProperty, new Thickness(0, 1, 0, 0)),
            }
        });
        // The close glyph is enlarged to 20, and a −5 top margin pulls it upward within its 32 px
        // tall Border.
        Styles.Add(new Style(x => x.OfType<TextBlock>().Class("chromeCloseIcon"))
        {
            Setters =
            {
                new Setter(TextBlock.FontSizeProperty, 20d),
                new Setter(TextBlock.LineHeightProperty, 19d),
                new Setter(Layoutable.MarginProperty, new Thickness(0, -5, 0, 0)),
            }
        });

        // Title tool buttons are 32×30 with rounded corners, transparent until hovered.
        Styles.Add(new Style(x => x.OfType<Border>().Class("titleToolButton"))
        {
            Setters =
            {
                new Setter(Layoutable.WidthProperty, 32d),
                new Setter(Layoutable.HeightProperty, 30d),
                new Setter(Border.CornerRadiusProperty, new CornerRadius(7)),
                new Setter(Border.BackgroundProperty, Brushes.Transparent),
            }
        });
        Styles.Add(new Style(x => x.OfType<Button>().Class(":pointerover").Descendant().OfType<Border>().Class("titleToolButton"))
        {
            Setters = { new Setter(Border.BackgroundProperty, Solid(0xFF183A31)) }
        });

        // Every tab always has a 2 px bottom border that stays transparent until the tab is
        // selected. Because the thickness never changes, selecting a tab changes only its colours,
        // not its height.
        Styles.Add(new Style(x => x.OfType<Border>().Class("appTab"))
        {
            Setters =
            {
                new Setter(Border.BackgroundProperty, Brushes.Transparent),
                new Setter(Border.BorderBrushProperty, Brushes.Transparent),
                new Setter(Border.BorderThicknessProperty, new Thickness(0, 0, 0, 2)),
            }
        });
        // A selected tab under the pointer matches both this rule and the next. The :selected rule
        // comes later, so the selected look wins.
        Styles.Add(new Style(x => x.OfType<ListBoxItem>().Class(":pointerover").Descendant().OfType<Border>().Class("appTab"))
        {
            Setters = { new Setter(Border.BackgroundProperty, Solid(0xFF12251F)) }
        });
        Styles.Add(new Style(x => x.OfType<ListBoxItem>().Class(":selected").Descendant().OfType<Border>().Class("appTab"))
        {
            Setters =
            {
                new Setter(Border.BackgroundProperty, Solid(0xFF102B24)),
                new Setter(Border.BorderBrushProperty, Solid(0xFF17614F)),
            }
        });

        // Sub tabs use a 999 corner radius, so they draw as pills at any width.
        Styles.Add(new Style(x => x.OfType<Border>().Class("subTab"))
        {
            Setters =
            {
                new Setter(Border.BackgroundProperty, Brushes.Transparent),
                new Setter(Border.BorderBrushProperty, Brushes.Transparent),
                new Setter(Border.BorderThicknessProperty, new Thickness(0)),
                new Setter(Border.CornerRadiusProperty, new CornerRadius(999)),
            }
        });
        Styles.Add(new Style(x => x.OfType<ListBoxItem>().Class(":pointerover").Descendant().OfType<Border>().Class("subTab"))
        {
            Setters = { new Setter(Border.BackgroundProperty, Solid(0xFF14251F)) }
        });
        // This :selected rule follows the hover rule, so a hovered selected sub tab keeps its
        // selected fill.
        Styles.Add(new Style(x => x.OfType<ListBoxItem>().Class(":selected").Descendant().OfType<Border>().Class("subTab"))
        {
            Setters = { new Setter(Border.BackgroundProperty, Solid(0xFF17614F)) }
        });

        // The address box's look is set through TemplatedControl properties, so the theme's own
        // TextBox styling for these properties is overridden.
        Styles.Add(new Style(x => x.OfType<TextBox>().Class("addressBar"))
        {
            Setters =
            {
                new Setter(TemplatedControl.BackgroundProperty, Solid(0xFF091613)),
                new Setter(TemplatedControl.BorderBrushProperty, Solid(0xFF1D3B32)),
                new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(1)),
                new Setter(TemplatedControl.CornerRadiusProperty, new CornerRadius(8)),
                new Setter(TemplatedControl.ForegroundProperty, Solid(0xFFC9D7D0)),
                new Setter(TextBox.CaretBrushProperty, Solid(0xFFC9D7D0)),
                new Setter(TextBox.SelectionBrushProperty, Solid(0xFF17614F)),
                new Setter(TemplatedControl.PaddingProperty, new Thickness(10, 6)),
                new Setter(TemplatedControl.FontSizeProperty, 12d),
            }
        });
        // While the box has focus, only its border colour changes; the other setters stay in
        // force.
        Styles.Add(new Style(x => x.OfType<TextBox>().Class("addressBar").Class(":focus"))
        {
            Setters = { new Setter(TemplatedControl.BorderBrushProperty, Solid(0xFF35A98B)) }
        });

        // Browser buttons are 28×28 and, unlike the title tools, keep a filled background even
        // when idle.
        Styles.Add(new Style(x => x.OfType<Border>().Class("browserButton"))
        {
            Setters =
            {
                new Setter(Layoutable.WidthProperty, 28d),
                new Setter(Layoutable.HeightProperty, 28d),
                new Setter(Border.CornerRadiusProperty, new CornerRadius(7)),
                new Setter(Border.BackgroundProperty, Solid(0xFF10211C)),
            }
        });
        Styles.Add(new Style(x => x.OfType<Button>().Class(":pointerover").Descendant().OfType<Border>().Class("browserButton"))
        {
            Setters = { new Setter(Border.BackgroundProperty, Solid(0xFF183A31)) }
        });

        // wsEntry and wsAvatar use the same idle, hover and selected colours, so a workspace keeps
        // the same colour in expanded and collapsed mode.
        Styles.Add(new Style(x => x.OfType<Border>().Class("wsEntry"))
        {
            Setters = { new Setter(Border.BackgroundProperty, Solid(0xFF18211E)) }
        });
        Styles.Add(new Style(x => x.OfType<ListBoxItem>().Class(":pointerover").Descendant().OfType<Border>().Class("wsEntry"))
        {
            Setters = { new Setter(Border.BackgroundProperty, Solid(0xFF1F332D)) }
        });
        // This :selected rule comes after the hover rule, so a hovered selected entry keeps its
        // selected fill.
        Styles.Add(new Style(x => x.OfType<ListBoxItem>().Class(":selected").Descendant().OfType<Border>().Class("wsEntry"))
        {
            Setters = { new Setter(Border.BackgroundProperty, Solid(0xFF17614F)) }
        });

        Styles.Add(new Style(x => x.OfType<Border>().Class("wsAvatar"))
        {
            Setters = { new Setter(Border.BackgroundProperty, Solid(0xFF18211E)) }
        });
        Styles.Add(new Style(x => x.OfType<ListBoxItem>().Class(":pointerover").Descendant().OfType<Border>().Class("wsAvatar"))
        {
            Setters = { new Setter(Border.BackgroundProperty, Solid(0xFF1F332D)) }
        });
        // The selected rule for avatars is last of the three, so it wins over hover in the same
        // way.
        Styles.Add(new Style(x => x.OfType<ListBoxItem>().Class(":selected").Descendant().OfType<Border>().Class("wsAvatar"))
        {
            Setters = { new Setter(Border.BackgroundProperty, Solid(0xFF17614F)) }
        });
    }
}
