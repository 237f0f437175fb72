using System.Text.Json;
namespace SeldeRix.Core.Services;

/// <summary>A loaded catalog and where it came from: <c>Online</c>, <c>Cached</c> or <c>NetworkError</c>.</summary>
public sealed record Catalog<T>(IReadOnlyList<T> Items, string State);

/// <summary>Loads the ports and web games catalogs from the hub, keeping the last good copy beside library.json.</summary>
public sealed class CatalogService(HttpClient http, string directory)
{
    public Task<Catalog<Port>> LoadPortsAsync(Preferences preferences, CancellationToken ct = default) => LoadAsync<Port>(preferences.CatalogUrl, "catalog.json", ct);

    public Task<Catalog<WebGame>> LoadWebGamesAsync(Preferences preferences, CancellationToken ct = default) => LoadAsync<WebGame>(preferences.WebGamesUrl, "webgames.json", ct);

    /// <summary>
    /// A successful fetch is saved before returning. On failure, the saved copy is returned as
    /// "Cached", or an empty list as "NetworkError" if there is none.
    /// </summary>
    private async Task<Catalog<T>> LoadAsync<T>(string url, string name, CancellationToken ct)
    {
        var saved = Path.Combine(directory, name);
        try
        {
            var text = await http.GetStringAsync(url, ct);
            // A body of JSON "null" counts as a failed fetch, not as an empty catalog.
            var items = JsonSerializer.Deserialize<List<T>>(text, JsonFiles.Options) ?? throw new JsonException("Empty catalog");
            JsonFiles.Write(saved, items);
            return new(items, "Online");
        }
        catch (Exception exception) when (exception is HttpRequestException or JsonException or InvalidOperationException or TaskCanceledException && !ct.IsCancellationRequested)
        {
            List<T>? items = null;
            // A corrupt saved copy is treated the same as having none.
            try { items = JsonFiles.Read<List<T>>(saved); } catch (JsonException) { }
            return items is null ? new([], "NetworkError") : new(items, "Cached");
        }
    }
}
