namespace SeldeRix.Core;

using System.Text.Json.Serialization;

/// <summary>The subset of the GitHub repository API data that is kept.</summary>
public sealed record RepoInfo(
    [property: JsonPropertyName("full_name")] string FullName,
    [property: JsonPropertyName("description")] string? Description,
    [property: JsonPropertyName("stargazers_count")] int Stars,
    [property: JsonPropertyName("html_url")] string HtmlUrl
);
