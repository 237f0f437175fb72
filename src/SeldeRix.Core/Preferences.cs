namespace SeldeRix.Core;

using System.IO;

/// <summary>User-controlled launcher preferences.</summary>
public sealed record Preferences
{
  /// <summary>
  /// The UI language defaults to "es". Only English is treated specially, through L.English.
  /// </summary>
  public string Language { get; set; } = "es";
  public string Theme { get; set; } = "dark";
  public string CatalogUrl { get; set; } = "https://ports-hub.example/ports/catalog.json";
  public string WebGamesUrl { get; set; } = "https://ports-hub.example/ports/webgames.json";
  /// <summary>
  /// The trailing slash matters because GitHubClient resolves "repos/..." against this base.
  /// Without it, the last path segment of the base would be dropped.
  /// </summary>
  public string GitHubApiUrl { get; set; } = "https://api.github.com/";
  /// <summary>
  /// The per-user default lies under LocalApplicationData, so no administrator rights are needed.
  /// </summary>
  public string GamesFolder { get; set; } = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "SeldeRix", "Games");

  // Appearance: user-customizable primary color for accents.
  public string AccentColor { get; set; } = "#6DE4D0";

  // Appearance: card size, card layout and library view.
  public string CardSize { get; set; } = "medium";
  public string CardLayout { get; set; } = "landscape";
  public string LibraryView { get; set; } = "cards";

  // Web-game panel render mode and which panels appear on the Home screen.
  public string WebGameView { get; set; } = "grid";
  public bool HomeShowSlider { get; set; } = true;
  public bool HomeShowContinue { get; set; } = true;
  public bool HomeShowSaved { get; set; } = true;
  public bool HomeShowLatest { get; set; } = true;
  public bool HomeShowGenres { get; set; } = true;

  /// <summary>Display name chosen during first-run onboarding ("" = unset).</summary>
  public string ProfileName { get; set; } = "";

  /// <summary>True once the first-run profile screen has been completed.</summary>
  public bool ProfileSetupCompleted { get; set; } = false;

  // Auto-update on launch (default ON).
  public bool AutoCheckUpdates { get; set; } = true;

  // Self-update manifest URL. User-configurable.
  public string UpdateManifestUrl { get; set; } = "https://ports-hub.example/ports/update.json";
}
