/*
 * Immutable records carrying build stage messages, a tool's package and path, and a build's paths
 * and commit.
 */
namespace SeldeRix.Core;

public sealed record BuildProgress(
    string Stage,
    string Message);

public sealed record BuildToolState(
    string Name,
    string PackageId,
    string Path)
{
    /// <summary>
    /// Checked against the disk on every read, so the answer can change between calls.
    /// </summary>
    public bool Available => !String.IsNullOrWhiteSpace(Path) && File.Exists(Path);
}

public sealed record BuildResult(
    string SourceRoot,
    string BuildRoot,
    string Executable,
    string UserDataRoot,
    string Commit);
