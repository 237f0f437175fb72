/*
 * Records for a mod entry, disabled by default, and an import result pairing it with conflict
 * strings.
 */
namespace SeldeRix.Core;

public sealed record ModEntry(
    string PortId,
    string Id,
    string Name,
    bool Enabled = false,
    string Deployment = "",
    DateTimeOffset? ImportedAt = null);

public sealed record ModImportResult(ModEntry Entry, IReadOnlyList<string> Conflicts);
