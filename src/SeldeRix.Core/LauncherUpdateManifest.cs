namespace SeldeRix.Core;

/// <summary>The self-update manifest published beside the catalog.</summary>
public sealed record LauncherUpdateManifest
{
    /// <summary>
    /// UpdateService accepts only schema 1, a parseable version, an https InstallerUrl and a
    /// 64-digit hex Sha256. A SizeBytes of 0 means the size is unknown.
    /// </summary>
    public int SchemaVersion { get; init; }
    public string Version { get; init; } = "";
    public string InstallerUrl { get; init; } = "";
    public string Sha256 { get; init; } = "";
    public long SizeBytes { get; init; }
}
