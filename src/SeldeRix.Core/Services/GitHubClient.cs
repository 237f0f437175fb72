using System.Net;
using System.Text.Json;
namespace SeldeRix.Core.Services;

/// <summary>Reads a port's repository and its release to download from the GitHub API.</summary>
public sealed class GitHubClient(HttpClient http, string apiUrl)
{
    public async Task<ProjectInfo> GetProjectAsync(string repository, CancellationToken ct = default)
    {
        var repo = await GetAsync<RepoInfo>($"repos/{repository}", ct);
        var releases = await GetAsync<List<Release>>($"repos/{repository}/releases", ct);
        // Drafts and releases without assets are skipped. The first stable release in API order is
        // preferred, then the first prerelease, and "noRelease" if neither exists.
        var usable = releases.Where(r => !r.Draft && r.Assets is { Count: > 0 }).ToList();
        var release = usable.FirstOrDefault(r => !r.Prerelease) ?? usable.FirstOrDefault() ?? throw new LauncherException("noRelease");
        return new(repo, release, DateTimeOffset.UtcNow);
    }

    private async Task<T> GetAsync<T>(string path, CancellationToken ct)
    {
        // The relative path is resolved against apiUrl, which therefore needs a trailing slash.
        using var request = new HttpRequestMessage(HttpMethod.Get, new Uri(new Uri(apiUrl), path));
        // The GitHub API rejects requests that carry no User-Agent.
        request.Headers.UserAgent.ParseAdd("SeldeRix");
        request.Headers.Accept.ParseAdd("application/vnd.github+json");
        using var response = await http.SendAsync(request, ct);
        // 403 is treated as rate limiting, the same as 429. Both map to the "rate" message key.
        if (response.StatusCode is HttpStatusCode.Forbidden or HttpStatusCode.TooManyRequests) throw new LauncherException("rate");
        if (response.StatusCode == HttpStatusCode.NotFound) throw new LauncherException("notFound");
        response.EnsureSuccessStatusCode();
        // A "null" body and malformed JSON both become "invalid".
        try { return JsonSerializer.Deserialize<T>(await response.Content.ReadAsStringAsync(ct), JsonFiles.Options) ?? throw new LauncherException("invalid"); }
        catch (JsonException) { throw new LauncherException("invalid"); }
    }
}
