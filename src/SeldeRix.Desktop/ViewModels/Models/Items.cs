using Avalonia.Media.Imaging;
using SeldeRix.Core;

namespace SeldeRix.Desktop.ViewModels.Models;

/// <summary>A card with a cover loaded on demand.</summary>
public abstract class CardItem(MainViewModel owner) : Observable
{
    private Bitmap? _artwork;
    public MainViewModel Owner { get; } = owner;
    public Language L => Owner.L;
    public Bitmap? Artwork { get => _artwork; set => Set(ref _artwork, value); }
    public abstract string Name { get; }
    public abstract string CoverUrl { get; }
    public abstract string PrimaryText { get; }
}

public sealed class PortItem : CardItem
{
    private LibraryEntry? _entry;

    public PortItem(MainViewModel owner, Port port) : base(owner)
    {
        Port = port;
        Entry = owner.Library.Find(port);
    }

    public Port Port { get; }
    public LibraryEntry? Entry { get => _entry; set { _entry = value; Playable = value?.CanPlay == true; Refresh(); } }
    /// <summary>Whether the card offers Play; taken when the entry is read, as the button shows it.</summary>
    public bool Playable { get; private set; }
    public override string Name => Port.Name;
    public override string CoverUrl => Port.CoverUrl;
    public override string PrimaryText => Playable ? L["Play"] : L["Download"];
    public string Status => Playable ? L["Ready"] : Entry is null ? L["Community"] : L["Saved"];
    public string RuntimePlatformsText => string.Join(", ", Port.Platforms);
    public string Version => Entry?.Version ?? "";
    public string ReleaseChannelText => Port.Channel;
    public string AvailabilityText => Port.Availability;
    public string SourceTypeText => Port.SourceType;
    public string AndroidTableText => Port.Android;
    public string LinuxTableText => Port.Linux;
    public string ModsTableText => Port.Mods.IsManaged ? L["Managed"] : Port.Mods.IsBuiltin ? L["Builtin"] : "—";
    public string BuildTableText => Port.Build;
    public string InstalledSizeText => Entry?.InstalledSizeBytes is long bytes ? $"{bytes / 1048576.0:0.0} MB" : "";
    public string Repository => Port.Repository;
    public string TagsText => string.Join(", ", Port.Tags);
    public string RequiredFilesText => Port.RequiredFiles;
    public string Description => Port.Summary(L.English);
}

public sealed class WebGameItem(MainViewModel owner, WebGame game) : CardItem(owner)
{
    public WebGame Game { get; } = game;
    public override string Name => Game.Name;
    public override string CoverUrl => Game.CoverUrl;
    public override string PrimaryText => Game.CanPlay ? L["PlayWeb"] : L["OpenProject"];
    public string ProjectText => L["Website"];
    public string Description => Game.Summary(L.English);
    public string PlatformLabel => string.Join(" · ", Game.Platforms);
    public string BrowserTech => Game.BrowserTech;
    public string ModeLabel => Game.PlayMode switch { "instant" => L["WebInstant"], "own-files" => L["WebOwnFiles"], "local-build" => L["WebLocalBuild"], _ => L["WebPlayable"] };
}

public sealed record GenreRow(string Genre, string Title, string ViewAll, IReadOnlyList<PortItem> Games);

public sealed record GenreEntry(string Key, string Title, int Total, bool IsSelected);

public sealed record CardRow(IReadOnlyList<CardItem> Games);

public sealed class DownloadItem(Language language, string name) : Observable
{
    private string _label = "";
    private double _percent;
    private bool _indeterminate = true, _active = true;
    private string? _folder;
    public Language L { get; } = language;
    public string Name { get; } = name;
    public CancellationTokenSource Cancellation { get; } = new();
    public string Label { get => _label; set => Set(ref _label, value); }
    public double Percent { get => _percent; set => Set(ref _percent, value); }
    public bool Indeterminate { get => _indeterminate; set => Set(ref _indeterminate, value); }
    public bool Active { get => _active; set => Set(ref _active, value); }
    public string? Folder { get => _folder; set { Set(ref _folder, value); OnPropertyChanged(nameof(CanOpen)); } }
    public bool CanOpen => Folder is not null && Directory.Exists(Folder);

    public void Report(TransferProgress progress)
    {
        Percent = progress.Percent;
        Indeterminate = progress.Total is not > 0;
        Label = Indeterminate ? L[progress.Stage] : $"{L[progress.Stage]} · {progress.Percent:0}%";
    }

    public void End(string label, string? folder = null)
    {
        Active = false;
        Indeterminate = false;
        Label = label;
        Folder = folder;
        if (folder is not null) Percent = 100;
    }
}
