/*
 * Holds a downloaded port with optional install details (executable path, folders, version, size,
 * last played); its two computed properties are left out of JSON.
 */
namespace SeldeRix.Core;

using System;
using System.IO;
using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Serialization;

/// <summary>A port that has been downloaded and (possibly) installed.</summary>
public sealed record LibraryEntry(
    Port Port,
    string? Executable = null,
    string? Directory = null,
    string? Version = null,
    bool Managed = false,
    DateTimeOffset? LastPlayed = null,
    long? InstalledSizeBytes = null,
    string? GameDataRoot = null,
    string? UserDataRoot = null,
    string? BuildRecipe = null
)
{
  /// <summary>
  /// Derived from Port, so JsonIgnore keeps it out of saved data.
  /// </summary>
  [JsonIgnore] public string Key => Port.Key;
  /// <summary>
  /// Checks the disk on each read; false when Executable is null or the file is gone.
  /// </summary>
  [JsonIgnore] public bool CanPlay => Executable is not null && File.Exists(Executable);
}
