using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
namespace SeldeRix.Core;

/// <summary>The launcher's JSON files: shared options, reading, writing and name hashes.</summary>
public static class JsonFiles
{
    public static readonly JsonSerializerOptions Options = new(JsonSerializerDefaults.Web) { WriteIndented = true };

    /// <summary>
    /// Lowercase hex SHA-256 of the UTF-8 bytes, always 64 characters.
    /// </summary>
    public static string Hash(string text) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(text))).ToLowerInvariant();

    /// <summary>
    /// A missing file gives default (null for reference types). A malformed file throws
    /// JsonException.
    /// </summary>
    public static T? Read<T>(string path) => File.Exists(path) ? JsonSerializer.Deserialize<T>(File.ReadAllText(path), Options) : default;

    public static void Write<T>(string path, T value)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);
        // Writing to a sibling .tmp file and then moving it over the target means an interrupted
        // write leaves the previous file intact.
        var partial = path + ".tmp";
        File.WriteAllText(partial, JsonSerializer.Serialize(value, Options));
        File.Move(partial, path, true);
    }
}
