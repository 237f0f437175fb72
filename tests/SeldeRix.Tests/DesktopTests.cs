using System.Net;
using System.Text.Json;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.Headless.XUnit;
using Avalonia.VisualTree;
using SeldeRix.Core;
using SeldeRix.Desktop;
using SeldeRix.Desktop.ViewModels;
using SeldeRix.Desktop.ViewModels.Models;
using SeldeRix.Desktop.Views;

namespace SeldeRix.Tests;

public class DesktopTests
{
    private const string Url = "https://hub.test/";
    private readonly Hub _hub = new();
    private readonly string _data = Temp.Folder();

    public DesktopTests()
    {
        _hub.Json(Url + "catalog.json", """
            [{"id":"starfall","name":"Starfall","genre":"Action","repository":"demo/starfall","featured":true,"platforms":["Linux"],"tags":["3D","space"],"mods":{"mode":"managed"},"description":"Plataformas","descriptionEn":"Platformer"},
             {"id":"moon","name":"Moon Base","genre":"Action","repository":"demo/moon"},
             {"id":"racer","name":"Pixel Racer","genre":"Racing","repository":"demo/racer"}]
            """);
        _hub.Json(Url + "webgames.json", """
            [{"id":"orbit","name":"Orbit","playUrl":"https://play.test/orbit","playMode":"instant","description":"Órbitas","descriptionEn":"Orbits"},
             {"id":"lab","name":"Retro Lab","projectUrl":"https://project.test/lab","playMode":"local-build"}]
            """);
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", _data);
    }

    private async Task<MainWindow> Open(string preferences = "")
    {
        Directory.CreateDirectory(Path.Combine(_data, "SeldeRix"));
        File.WriteAllText(Path.Combine(_data, "SeldeRix", "preferences.json"), $$"""
            {"catalogUrl":"{{Url}}catalog.json","webGamesUrl":"{{Url}}webgames.json","gitHubApiUrl":"{{Url}}","updateManifestUrl":"{{Url}}update.json",
             "gamesFolder":"{{Path.Combine(_data, "games")}}","autoCheckUpdates":false{{preferences}}}
            """);
        var window = new MainWindow(new MainViewModel(new HttpClient(_hub)));
        window.Show();
        await Temp.Until(() => window.Model.Ports.Count > 0);
        return window;
    }

    private static List<string> Texts(Avalonia.Visual window) =>
        window.GetVisualDescendants().OfType<TextBlock>().Select(t => t.Text ?? "").Where(t => t != "").ToList();

    private static Button Click(Window window, Func<Button, bool> which)
    {
        window.UpdateLayout();
        var button = window.GetVisualDescendants().OfType<Button>().First(which);
        button.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        return button;
    }

    private static async Task<T> Dialog<T>(Window owner) where T : Window
    {
        await Temp.Until(() => owner.OwnedWindows.OfType<T>().Any());
        return owner.OwnedWindows.OfType<T>().First();
    }

    private static List<string> Cards(Window window)
    {
        window.UpdateLayout();
        return window.GetVisualDescendants().OfType<GameCard>().Select(card => ((CardItem)card.DataContext!).Name).ToList();
    }

    private string Link(string id, string script = "")
    {
        var path = Path.Combine(_data, id + ".sh");
        File.WriteAllText(path, "#!/bin/sh\n" + script);
        File.SetUnixFileMode(path, (UnixFileMode)0x1ED);
        new LibraryStore(Path.Combine(_data, "SeldeRix")).Import(new Port { Id = id, Name = id }, path);
        return path;
    }

    private void Release(string repository, string name, Func<HttpResponseMessage> asset)
    {
        _hub.Json(Url + $"repos/{repository}", $$"""{"full_name":"{{repository}}","html_url":"https://github.test/{{repository}}"}""");
        _hub.Json(Url + $"repos/{repository}/releases", $$"""[{"tag_name":"v1","assets":[{"name":"{{name}}","browser_download_url":"{{Url}}{{name}}","size":1}]}]""");
        _hub.Routes[Url + name] = asset;
    }

    [AvaloniaFact]
    public async Task HomeShowsARowPerGenreAndTheWebRowsInSpanishByDefault()
    {
        var window = await Open();
        window.UpdateLayout();
        Assert.Equal("Catálogo actualizado · 3 proyectos · 2 juegos web", window.Model.FooterText);
        Assert.Equal(["Action", "Starfall", "Moon Base", "Racing", "Pixel Racer", "Juega desde aquí.", "Orbit", "Retro Lab"],
            Texts(window).Where(t => t is "Action" or "Racing" or "Juega desde aquí." or "Starfall" or "Moon Base" or "Pixel Racer" or "Orbit" or "Retro Lab"));
        var captions = window.GetVisualDescendants().OfType<Button>().Where(b => b.Classes.Contains("caption")).ToList();
        captions[1].RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        Assert.Equal(WindowState.Maximized, window.WindowState);
        captions[1].RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        Assert.Equal(WindowState.Normal, window.WindowState);
        captions[0].RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        Assert.Equal(WindowState.Minimized, window.WindowState);
        Click(window, b => b.Classes.Contains("caption-close"));
        Assert.False(window.IsVisible);
    }

    [AvaloniaFact]
    public async Task ViewAllOpensAllOnTheGenreAndTheSidebarFilters()
    {
        var window = await Open();
        Click(window, b => b.CommandParameter is GenreRow { Genre: "Racing" });
        Assert.Equal(["Pixel Racer"], Cards(window));
        var sidebar = window.GetVisualDescendants().OfType<Button>().Where(b => b.Classes.Contains("genre")).Select(b => (GenreEntry)b.DataContext!);
        Assert.Equal([("Todos", 3, false), ("Action", 2, false), ("Racing", 1, true)], sidebar.Select(e => (e.Title, e.Total, e.IsSelected)));
        Click(window, b => b.CommandParameter is "Action");
        Assert.Equal(["Starfall", "Moon Base"], Cards(window));
        Click(window, b => b.CommandParameter is "");
        Assert.Equal(3, Cards(window).Count);
    }

    [AvaloniaFact]
    public async Task InstalledShowsPlayableEntriesAndStoreTheFeaturedPorts()
    {
        Link("moon");
        new LibraryStore(Path.Combine(_data, "SeldeRix")).Add(new Port { Id = "racer" });
        var window = await Open();
        window.Model.GoInstalled();
        Assert.Equal(["Moon Base"], Cards(window));
        window.Model.GoStore();
        Assert.Equal(["Starfall"], Cards(window));
    }

    [AvaloniaFact]
    public async Task FreeEpicShowsTheWebGamesAsGridOrListInTheChosenLanguage()
    {
        var window = await Open(",\"language\":\"en\"");
        window.Model.GoFreeEpic();
        window.UpdateLayout();
        Assert.Equal(["Orbit", "▶  Play in SeldeRix", "Retro Lab", "Open project ↗"], window.GetVisualDescendants().OfType<WebGameCard>().SelectMany(Texts));
        window.Close();
        window = await Open(",\"language\":\"en\",\"webGameView\":\"list\"");
        window.Model.GoFreeEpic();
        window.UpdateLayout();
        Assert.Empty(window.GetVisualDescendants().OfType<WebGameCard>());
        var texts = Texts(window);
        Assert.True(new[] { "Orbits", "Instant", "Local build", "▶  Play in SeldeRix", "Open project ↗", "↗  Project" }.All(texts.Contains));
    }

    [AvaloniaFact]
    public async Task ThePrimaryActionDownloadsAPortIntoAPlayableEntry()
    {
        Release("demo/starfall", "starfall.zip", () => new HttpResponseMessage { Content = new ByteArrayContent(CoreTests.Zip("starfall.sh")) });
        _hub.Json(Url + "repos/demo/moon", "{}");
        _hub.Json(Url + "repos/demo/moon/releases", "[]");
        var window = await Open();
        Click(window, b => b.CommandParameter is PortItem { Name: "Moon Base" });
        await Temp.Until(() => window.Model.FooterText == window.Model.L["noRelease"]);

        var card = (PortItem)Click(window, b => b.CommandParameter is PortItem { Name: "Starfall" }).CommandParameter!;
        Click(await Dialog<AssetDialog>(window), b => b.Content is "↓  Descargar");
        await Temp.Until(() => window.Model.Downloads.FirstOrDefault()?.Active == false);
        var download = Assert.Single(window.Model.Downloads);
        Assert.Equal(("Starfall", "Listo", 100d, true), (download.Name, download.Label, download.Percent, download.CanOpen));
        var entry = new LibraryStore(Path.Combine(_data, "SeldeRix")).Entries.Single();
        Assert.True(entry.CanPlay && entry.Managed && entry.InstalledSizeBytes > 0);
        Assert.Equal(("v1", "▶  Jugar"), (entry.Version, card.PrimaryText));
    }

    private sealed class GatedStream(byte[] data) : MemoryStream(data)
    {
        public TaskCompletionSource Gate { get; } = new();

        public override async ValueTask<int> ReadAsync(Memory<byte> buffer, CancellationToken ct)
        {
            if (Position > 0) await Gate.Task.WaitAsync(ct);
            return Read(buffer.Span[..(int)Math.Min(buffer.Length, Length / 2)]);
        }
    }

    [AvaloniaFact]
    public async Task ADownloadShowsItsProgressAndCanBeCanceled()
    {
        var stream = new GatedStream(new byte[1000]);
        Release("demo/starfall", "starfall.zip", () => new HttpResponseMessage { Content = new StreamContent(stream) { Headers = { ContentLength = 1000 } } });
        var window = await Open();
        Click(window, b => b.CommandParameter is PortItem { Name: "Starfall" });
        Click(await Dialog<AssetDialog>(window), b => b.Content is "↓  Descargar");
        window.Model.GoDownloads();
        await Temp.Until(() => window.Model.Downloads.FirstOrDefault()?.Percent == 50);
        var download = window.Model.Downloads.Single();
        Assert.Equal(("Descargando · 50%", false), (download.Label, download.Indeterminate));
        Click(window, b => b.Content is "×");
        await Temp.Until(() => !download.Active);
        Assert.Equal(("Cancelado", false), (download.Label, download.CanOpen));
        Assert.False(new LibraryStore(Path.Combine(_data, "SeldeRix")).Entries.Single().CanPlay);
    }

    [AvaloniaFact]
    public async Task PlayStartsTheExecutableInItsFolderAndRecordsIt()
    {
        var script = Link("moon", "touch played\n");
        var window = await Open();
        Click(window, b => b.CommandParameter is PortItem { Name: "Moon Base" });
        await Temp.Until(() => File.Exists(Path.Combine(_data, "played")));
        Assert.NotNull(new LibraryStore(Path.Combine(_data, "SeldeRix")).Entries.Single().LastPlayed);
        File.Delete(script);
        Click(window, b => b.CommandParameter is PortItem { Name: "Moon Base" });
        Assert.Equal(window.Model.L["MissingExe"], window.Model.FooterText);
    }

    [AvaloniaFact]
    public async Task TheLibraryTableListsEntriesAndItsMenuRemovesThem()
    {
        Link("moon");
        var library = new LibraryStore(Path.Combine(_data, "SeldeRix"));
        library.Add(JsonSerializer.Deserialize<List<Port>>(await _hub.Routes[Url + "catalog.json"]().Content.ReadAsStringAsync(), JsonFiles.Options)![0]);
        var window = await Open(",\"libraryView\":\"table\"");
        window.Model.GoLibrary();
        window.UpdateLayout();
        var texts = Texts(window);
        Assert.True(new[] { "Estado", "Archivos requeridos", "moon", "Starfall", "Linux", "3D, space", "SeldeRix", "Plataformas", "demo/starfall" }.All(texts.Contains));
        var options = Click(window, b => b.Content is "···" && b.CommandParameter is PortItem { Name: "Starfall" });
        var menu = (MenuFlyout)FlyoutBase.GetAttachedFlyout(options)!;
        menu.Items.OfType<MenuItem>().Last().RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));
        Click(await Dialog<ChoiceDialog>(window), b => b.Content is "Quitar de biblioteca");
        await Temp.Until(() => !File.ReadAllText(Path.Combine(_data, "SeldeRix", "library.json")).Contains("starfall"));
        Click(window, b => b.Content is "Tarjetas");
        Assert.Contains("\"libraryView\": \"cards\"", File.ReadAllText(Path.Combine(_data, "SeldeRix", "preferences.json")));
        Assert.Equal(["moon"], Cards(window));
    }

    private string Update(string version, byte[] installer, byte[] served)
    {
        var bin = Temp.Folder();
        File.WriteAllText(Path.Combine(bin, "powershell.exe"), $"#!/bin/sh\necho \"$@\" > {bin}/args\n");
        File.SetUnixFileMode(Path.Combine(bin, "powershell.exe"), (UnixFileMode)0x1ED);
        Environment.SetEnvironmentVariable("PATH", bin + ":" + Environment.GetEnvironmentVariable("PATH"));
        _hub.Json(Url + "update.json", $$"""{"schemaVersion":1,"version":"{{version}}","installerUrl":"{{Url}}setup.exe","sha256":"{{Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(installer))}}","sizeBytes":{{served.Length}}}""");
        _hub.Bytes(Url + "setup.exe", served);
        return Path.Combine(bin, "args");
    }

    [AvaloniaFact]
    public async Task ANewerVersionIsOfferedVerifiedAndHandedToTheHelper()
    {
        var installer = "installer"u8.ToArray();
        var launched = Update("1.0.1", installer, installer);
        var window = await Open(",\"autoCheckUpdates\":true");
        Click(await Dialog<ChoiceDialog>(window), b => b.Content is "Descargar e instalar");
        await Temp.Until(() => File.Exists(launched) && !window.IsVisible);
        var updates = Path.Combine(_data, "SeldeRix", "Updates");
        Assert.Equal(installer, File.ReadAllBytes(Path.Combine(updates, "SeldeRix-Ports-Setup-1.0.1.exe")));
        Assert.Contains($"-File {updates}/apply-selderix-update.ps1", File.ReadAllText(launched));
    }

    [AvaloniaFact]
    public async Task NothingIsOfferedWhenNotNewerAndAWrongDownloadIsNotLaunched()
    {
        var launched = Update("1.0.0", "installer"u8.ToArray(), "installer"u8.ToArray());
        var window = await Open(",\"autoCheckUpdates\":true");
        await Task.Delay(200);
        Avalonia.Threading.Dispatcher.UIThread.RunJobs();
        Assert.Empty(window.OwnedWindows);
        window.Close();

        Update("2.0.0", "installer"u8.ToArray(), "tampered!"u8.ToArray());
        window = await Open(",\"autoCheckUpdates\":true");
        Click(await Dialog<ChoiceDialog>(window), b => b.Content is "Descargar e instalar");
        await Temp.Until(() => window.Model.FooterText == window.Model.L["updateChecksum"]);
        Assert.False(File.Exists(launched));
        Assert.True(window.IsVisible);
    }
}
