using System.ComponentModel.Design;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using SeldeRix.Core;
using SeldeRix.Desktop.ViewModels;
using SeldeRix.Desktop.ViewModels.Models;

namespace SeldeRix.Desktop;

// The window's start, and its pages composed from the Build… methods.
public partial class MainWindow
{
    private readonly ServiceContainer _services = new();

    public MainWindow(MainViewModel model)
    {
        InitializeComponent();
        DataContext = Model = model;
        _services.AddService(typeof(MainWindow), this);
        model.PropertyChanged += (_, e) => { if (e.PropertyName == nameof(MainViewModel.Page)) ShowPage(); };
        model.Downloads.CollectionChanged += (_, _) => { if (model.Page == "downloads") ShowPage(); };
        Opened += async (_, _) =>
        {
            ShowPage();
            await model.LoadCatalogsAsync();
            ShowPage();
            await CheckUpdateAsync();
        };
    }

    public MainViewModel Model { get; }
    private Language L => Model.L;

    private void ShowPage()
    {
        ContentRoot.Children.Clear();
        ContentRoot.Children.Add(Model.Page switch
        {
            "all" => AllPage(),
            "installed" => Page(L["Installed"], "", CardRows(Ports(p => Model.Library.Find(p)?.CanPlay == true))),
            "store" => Page(L["Featured"], "", CardRows(Ports(p => p.Featured))),
            "web" => Page(L["WebGamesTitle"], L["WebGamesSubtitle"], Model.Preferences.WebGameView == "list"
                ? new ItemsControl { ItemsSource = WebItems(), ItemTemplate = new FuncDataTemplate<object>((_, _) => BuildWebListItem()) }
                : WebRows()),
            "library" => LibraryPage(),
            "downloads" => Page(L["DownloadsTitle"], L["DownloadsSubtitle"], Model.Downloads.Count == 0
                ? new TextBlock { Text = L["NoTransfers"], Classes = { "muted" } }
                : new ItemsControl { ItemsSource = Model.Downloads, ItemTemplate = new FuncDataTemplate<object>((_, _) => BuildDownloadItem()) }),
            _ => Page(L["HomeTitle"], L["HomeSubtitle"],
                new ItemsControl
                {
                    ItemsPanel = new FuncTemplate<Panel?>(BuildHomeRowsPanel),
                    ItemTemplate = new FuncDataTemplate<object>((_, _) => BuildHomeGenreRow()),
                    ItemsSource = Model.Ports.GroupBy(p => p.Genre).Select(g => new GenreRow(g.Key, g.Key, L["ViewCatalog"], g.Select(p => new PortItem(Model, p)).ToList())).ToList()
                },
                new TextBlock { Text = L["WebGamesTitle"], FontSize = 21, FontWeight = FontWeight.Bold },
                WebRows())
        });
    }

    private static StackPanel Page(string title, string subtitle, params Control[] content)
    {
        var page = new StackPanel { Spacing = 16, Margin = new Thickness(0, 18) };
        page.Children.Add(new TextBlock { Text = title, FontSize = 26, FontWeight = FontWeight.Black });
        if (subtitle.Length > 0) page.Children.Add(new TextBlock { Text = subtitle, Classes = { "muted" } });
        page.Children.AddRange(content);
        return page;
    }

    private IEnumerable<PortItem> Ports(Func<Port, bool> filter) => Model.Ports.Where(filter).Select(p => new PortItem(Model, p));

    private List<WebGameItem> WebItems() => Model.WebGames.Select(g => new WebGameItem(Model, g)).ToList();

    // Cards in rows as wide as the page, each row built by the given row builder.
    private Control Rows(IEnumerable<CardItem> items, double aside, Func<Panel> panel, Func<Control> row)
    {
        var cards = items.ToArray();
        if (cards.Length == 0) return new TextBlock { Text = L["Nothing"], Classes = { "muted" } };
        var perRow = Math.Max(1, (int)(((Bounds.Width > 0 ? Bounds.Width : Width) - 40 - aside) / (Model.CardWidth + 14)));
        return new ItemsControl
        {
            ItemsPanel = new FuncTemplate<Panel?>(panel),
            ItemTemplate = new FuncDataTemplate<object>((_, _) => row()),
            ItemsSource = cards.Chunk(perRow).Select(games => new CardRow(games)).ToList()
        };
    }

    private Control CardRows(IEnumerable<CardItem> items, double aside = 0) => Rows(items, aside, () => (Panel)BuildVirtualizingItemsPanel(), BuildGamesList);

    private Control WebRows() => Rows(WebItems(), 0, BuildWebRowsPanel, BuildWebGamesRow);

    private Control AllPage()
    {
        var genres = Model.Ports.GroupBy(p => p.Genre).Select(g => new GenreEntry(g.Key, g.Key, g.Count(), g.Key == Model.SelectedGenre));
        var layout = new Grid { ColumnDefinitions = new ColumnDefinitions("200,*"), ColumnSpacing = 18 };
        layout.Children.Add(new ItemsControl
        {
            ItemsPanel = new FuncTemplate<Panel?>(() => (Panel)BuildGenreItemsPanel()),
            ItemTemplate = new FuncDataTemplate<object>((_, _) => BuildGenreSidebarButton()),
            ItemsSource = genres.Prepend(new GenreEntry("", L["All"], Model.Ports.Count, Model.SelectedGenre == "")).ToList()
        });
        var cards = CardRows(Ports(p => Model.SelectedGenre == "" || p.Genre == Model.SelectedGenre), 218);
        Grid.SetColumn(cards, 1);
        layout.Children.Add(cards);
        return Page(L["All"], "", layout);
    }

    private Control LibraryPage()
    {
        var items = Model.Library.Entries.Select(e => new PortItem(Model, e.Port)).ToList();
        var views = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6, Children = { ViewButton("cards", L["CardsView"]), ViewButton("table", L["TableView"]) } };
        return Page(L["LibraryTitle"], L["LibrarySubtitle"], views, Model.Preferences.LibraryView == "table" ? LibraryTable(items) : CardRows(items));
    }

    private Button ViewButton(string view, string text)
    {
        var button = new Button { Content = text };
        if (Model.Preferences.LibraryView == view) button.Classes.Add("primary");
        button.Click += (_, _) =>
        {
            Model.Preferences.LibraryView = view;
            Model.SavePreferences();
            ShowPage();
        };
        return button;
    }

    // The table: a header of the Table… words in the row's own column widths, then a row per entry.
    private Control LibraryTable(IReadOnlyList<PortItem> items)
    {
        string[] words = ["TableName", "TableStatus", "TableOrigin", "TableRuntime", "TableVersion", "TableChannel", "TableAvailability", "TableSource", "TableVerified", "TableAndroid",
            "TableLinux", "TableMods", "TableBuild", "TableSize", "TableRepository", "TableTags", "TableRequired", "TableDescription", "TableUrl", "TableActions"];
        var columns = ((Grid)((Border)LibraryTableRow.Build(_services)).Child!).ColumnDefinitions;
        var header = new Grid { ColumnSpacing = 10, Margin = new Thickness(11, 10) };
        for (var i = 0; i < words.Length; i++)
        {
            header.ColumnDefinitions.Add(new ColumnDefinition(columns[i].Width));
            header.Children.Add(new TextBlock { [Grid.ColumnProperty] = i, Text = L[words[i]], FontWeight = FontWeight.SemiBold, Classes = { "muted" } });
        }
        return new ScrollViewer
        {
            HorizontalScrollBarVisibility = Avalonia.Controls.Primitives.ScrollBarVisibility.Auto,
            Content = new StackPanel
            {
                Children =
                {
                    new Border { [!Border.BackgroundProperty] = new DynamicResourceExtension("Raised"), Child = header },
                    new ItemsControl { ItemsSource = items, ItemTemplate = new FuncDataTemplate<object>((_, _) => (Control)LibraryTableRow.Build(_services)) }
                }
            }
        };
    }

    private partial class LibraryTableRow
    {
        private sealed record Context(MainWindow RootObject);

        private static Context CreateContext(IServiceProvider? services) => new((MainWindow)services!.GetService(typeof(MainWindow))!);
    }

    private void MinBtn_Click(object? sender, RoutedEventArgs e) => WindowState = WindowState.Minimized;

    private void MaxBtn_Click(object? sender, RoutedEventArgs e) => WindowState = WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;

    private void CloseBtn_Click(object? sender, RoutedEventArgs e) => Close();

    private void GenreSidebar_Click(object? sender, RoutedEventArgs e)
    {
        Model.SelectedGenre = (sender as Button)?.CommandParameter as string ?? "";
        Model.GoAll();
    }

    private void HomeGenreViewAll_Click(object? sender, RoutedEventArgs e)
    {
        if ((sender as Button)?.CommandParameter is not GenreRow row) return;
        Model.SelectedGenre = row.Genre;
        Model.GoAll();
    }

    private void HomeGenreCard_Click(object? sender, RoutedEventArgs e) => Primary((sender as Button)?.CommandParameter);

    private void HomeGenreCard_Loaded(object? sender, RoutedEventArgs e) => LoadCover((sender as Control)?.DataContext);

    private void WebListItem_Loaded(object? sender, RoutedEventArgs e) => LoadCover((sender as Control)?.DataContext);

    private void WebListPlay_Click(object? sender, RoutedEventArgs e) => Primary((sender as Button)?.CommandParameter);

    private void WebListProject_Click(object? sender, RoutedEventArgs e)
    {
        if ((sender as Button)?.CommandParameter is WebGameItem { Game.HasProject: true } item) OpenExternal(item.Game.ProjectUrl);
    }

    private void LibraryTablePrimary_Click(object? sender, RoutedEventArgs e) => Primary((sender as Button)?.CommandParameter);

    private void OpenDownload_Click(object? sender, RoutedEventArgs e)
    {
        if ((sender as Button)?.CommandParameter is DownloadItem { CanOpen: true } item) OpenExternal(item.Folder!);
    }

    private void CancelDownload_Click(object? sender, RoutedEventArgs e)
    {
        if ((sender as Button)?.CommandParameter is DownloadItem item) item.Cancellation.Cancel();
    }
}
