/*
 * Holds one web game catalog entry, shaped for System.Text.Json. Initializers supply defaults such
 * as empty strings, empty arrays and Enabled true, and these apply when a field is absent. The
 * members marked JsonIgnore are derived on read and are never serialized. CanPlay and HasProject
 * both pass their URL through SafeHttpUrl.
 */
using System.Text.Json.Serialization;
namespace SeldeRix.Core;

public sealed record WebGame
{
    public string Id { get; init; } = "";
    public string Name { get; init; } = "";
    public string SourcePlatform { get; init; } = "Web";
    public string Category { get; init; } = "Web";
    public string[] Platforms { get; init; } = [];
    public string PlayMode { get; init; } = "instant";
    public string BrowserTech { get; init; } = "";
    public string ProjectUrl { get; init; } = "";
    public string PlayUrl { get; init; } = "";
    public string Repository { get; init; } = "";
    public string RequiredFiles { get; init; } = "";
    public string Description { get; init; } = "";
    public string DescriptionEn { get; init; } = "";
    public string[] Tags { get; init; } = [];
    public string AppIconUrl { get; init; } = "";
    public string CoverUrl { get; init; } = "";
    public string VerifiedAt { get; init; } = "";
    public string Verification { get; init; } = "Manual";
    public bool Featured { get; init; }
    public string Status { get; init; } = "";
    public bool Enabled { get; init; } = true;
    public string CatalogAddedAt { get; init; } = "";
    public string AccessVerification { get; init; } = "";
    public bool BrowserPlayTested { get; init; }
    public string ResearchCautionEs { get; init; } = "";
    public string ResearchCautionEn { get; init; } = "";
    [JsonIgnore] public bool CanPlay => SafeHttpUrl(PlayUrl);
    [JsonIgnore] public bool HasProject => SafeHttpUrl(ProjectUrl);
    /// <summary>
    /// The Id is lower-cased with the invariant culture, so "Foo" and "foo" both give "web:foo".
    /// </summary>
    [JsonIgnore] public string Key => $"web:{Id.ToLowerInvariant()}";
    /// <summary>
    /// Falls back to "Web" when the value is blank, since incoming data can override the default
    /// with an empty string.
    /// </summary>
    [JsonIgnore] public string Origin => string.IsNullOrWhiteSpace(SourcePlatform) ? "Web" : SourcePlatform;
    /// <summary>
    /// The English text is used only when it is requested and not blank; otherwise Description is
    /// returned, even if it is empty.
    /// </summary>
    public string Summary(bool english) => english && !string.IsNullOrWhiteSpace(DescriptionEn) ? DescriptionEn : Description;
    public static bool SafeHttpUrl(string value)
    {
        return Uri.TryCreate(value,UriKind.Absolute,out var uri)
            && uri.Scheme==Uri.UriSchemeHttps
            && string.IsNullOrEmpty(uri.UserInfo);
    }
}
