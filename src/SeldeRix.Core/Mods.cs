/*
 * Immutable record of mod-handling settings whose string defaults apply when a value isn't
 * supplied, plus computed flags derived from Mode that JSON serialization skips.
 */
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace SeldeRix.Core;

public sealed record ModSupport
{
    public string Mode { get; init; } = "none";
    public string Directory { get; init; } = "mods";
    public string Deployment { get; init; } = "auto";
    public string[] Preserve { get; init; } = Array.Empty<string>();
    public string Note { get; init; } = "";
    public string NoteEn { get; init; } = "";

    /// <summary>
    /// The comparison ignores case, so "Managed" also counts, while the default "none" leaves all
    /// three flags false.
    /// </summary>
    [JsonIgnore] public bool IsManaged => Mode.Equals("managed", StringComparison.OrdinalIgnoreCase);
    [JsonIgnore] public bool IsBuiltin => Mode.Equals("builtin", StringComparison.OrdinalIgnoreCase);
    /// <summary>
    /// Any Mode other than managed or builtin, such as "none", yields false.
    /// </summary>
    [JsonIgnore] public bool IsAvailable => IsManaged || IsBuiltin;
}
