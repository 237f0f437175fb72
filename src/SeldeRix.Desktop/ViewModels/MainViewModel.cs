using System.Collections.ObjectModel;
using Avalonia.Media.Imaging;
using SeldeRix.Core;
using SeldeRix.Core.Services;
using SeldeRix.Desktop.ViewModels.Models;

namespace SeldeRix.Desktop.ViewModels;

public sealed class MainViewModel : Observable
{
    private string _page = "home";
    private string _footerText = "";

    public MainViewModel(HttpClient http)
    {
        Http = http;
        Directory.CreateDirectory(DataFolder);
        Preferences = JsonFiles.Read<Preferences>(PreferencesFile) ?? new Preferences();
        L.Use(Preferences.Language);
        Library = new LibraryStore(DataFolder);
    }

    public static string DataFolder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SeldeRix");
    private static string PreferencesFile => Path.Combine(DataFolder, "preferences.json");

    public HttpClient Http { get; }
    public Preferences Preferences { get; }
    public Language L { get; } = new();
    public LibraryStore Library { get; }
    public IReadOnlyList<Port> Ports { get; private set; } = [];
    public IReadOnlyList<WebGame> WebGames { get; private set; } = [];
    public ObservableCollection<DownloadItem> Downloads { get; } = new();
    public Dictionary<string, Bitmap?> Covers { get; } = new();
    public string SelectedGenre { get; set; } = "";

    public string Title => "SeldeRix";
    public string FooterText { get => _footerText; set => Set(ref _footerText, value); }
    public double FooterFontSize => 11;

    // Card sizes follow the appearance preferences.
    public double CardWidth => Preferences.CardSize switch { "small" => 170, "large" => 260, _ => 210 };
    public double CardHeight => (Preferences.CardLayout == "portrait" ? CardWidth * 4 / 3 : CardWidth * 9 / 16) + 78;
    public double WebCardWidth => CardWidth;
    public double WebCardHeight => CardWidth * 9 / 16 + 78;

    /// <summary>The page shown in the window; set again on every navigation.</summary>
    public string Page { get => _page; private set { _page = value; OnPropertyChanged(); } }

    public void GoHome() => Page = "home";
    public void GoAll() => Page = "all";
    public void GoInstalled() => Page = "installed";
    public void GoFreeEpic() => Page = "web";
    public void GoStore() => Page = "store";
    public void GoLibrary() => Page = "library";
    public void GoDownloads() => Page = "downloads";

    public async Task LoadCatalogsAsync()
    {
        var catalogs = new CatalogService(Http, DataFolder);
        var ports = await catalogs.LoadPortsAsync(Preferences);
        var web = await catalogs.LoadWebGamesAsync(Preferences);
        Ports = ports.Items;
        WebGames = web.Items;
        FooterText = $"{L[ports.State]} · {Ports.Count} {L["Count"]} · {WebGames.Count} {L["WebGamesCount"]}";
    }

    public void SavePreferences() => JsonFiles.Write(PreferencesFile, Preferences);
}
