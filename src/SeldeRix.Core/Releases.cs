/*
 * Records mapping snake_case release JSON onto release and asset data, plus a snapshot tying a
 * release to repository info and its fetch time.
 */
using System.Text.Json.Serialization;

namespace SeldeRix.Core;

public sealed record ReleaseAsset(
    [property: JsonPropertyName("name")] string Name,
    [property: JsonPropertyName("browser_download_url")] string Url,
    [property: JsonPropertyName("size")] long Size,
    [property: JsonPropertyName("digest")] string Digest);

public sealed record Release(
    [property: JsonPropertyName("tag_name")] string Tag,
    [property: JsonPropertyName("body")] string Body,
    [property: JsonPropertyName("html_url")] string Url,
    [property: JsonPropertyName("draft")] bool Draft,
    [property: JsonPropertyName("prerelease")] bool Prerelease,
    [property: JsonPropertyName("assets")] List<ReleaseAsset> Assets);

public sealed record ProjectInfo(RepoInfo Repo, Release Release, DateTimeOffset FetchedAt);
