using System.Text.Json.Serialization;
namespace SeldeRix.Core;

public sealed record Port
{
    public string Id { get; init; } = "";
    public string Name { get; init; } = "";
    public string Repository { get; init; } = "";
    public string Genre { get; init; } = "";
    public string SourcePlatform { get; init; } = "PC";
    public string[] Platforms { get; init; } = [];
    public string Channel { get; init; } = "";
    public string Availability { get; init; } = "";
    public string SourceType { get; init; } = "";
    public string Android { get; init; } = "";
    public string Linux { get; init; } = "";
    public ModSupport Mods { get; init; } = new();
    public string Build { get; init; } = "";
    public string[] Tags { get; init; } = [];
    public string RequiredFiles { get; init; } = "";
    public string Description { get; init; } = "";
    public string DescriptionEn { get; init; } = "";
    public string CoverUrl { get; init; } = "";
    public string ProjectUrl { get; init; } = "";
    public string VerifiedAt { get; init; } = "";
    public string ExecutableName { get; init; } = "";
    public bool Featured { get; init; }
    /// <summary>
    /// Lowercased so that ids differing only in case give the same key.
    /// </summary>
    [JsonIgnore] public string Key => Id.ToLowerInvariant();
    /// <summary>
    /// A catalog entry can still set SourcePlatform to blank or null despite the "PC" default, so
    /// this falls back again.
    /// </summary>
    [JsonIgnore] public string Origin => string.IsNullOrWhiteSpace(SourcePlatform) ? "PC" : SourcePlatform;
    /// <summary>
    /// Gives the English text only when it is asked for and present, and otherwise the
    /// default-language Description.
    /// </summary>
    public string Summary(bool english) => english && !string.IsNullOrWhiteSpace(DescriptionEn) ? DescriptionEn : Description;
}
