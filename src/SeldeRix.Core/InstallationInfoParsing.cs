/*
 * Reads installation checksums from JSON written either as free text or as an object, and always
 * writes them back as an object with algorithm, value and appliesTo. For text, the first
 * standalone hex run of 64, 40, 32, 16 or 8 digits becomes the value. The algorithm comes from a
 * label in the text, or else from that run's length. The leftover text, with labels and
 * punctuation trimmed, becomes AppliesTo.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;

namespace SeldeRix.Core;

public sealed class InstallationChecksumJsonConverter : JsonConverter<InstallationChecksum>
{
    public override InstallationChecksum Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        if (reader.TokenType == JsonTokenType.String)
        {
            var text = reader.GetString() ?? "";
            // The \b boundaries reject hex runs of other lengths, so a 12-digit run never matches.
            var match = Regex.Match(text, @"(?i)\b(?:[0-9a-f]{64}|[0-9a-f]{40}|[0-9a-f]{32}|[0-9a-f]{16}|[0-9a-f]{8})\b");
            // Text with no matching run is kept whole as an "unknown" checksum.
            if (!match.Success) return new InstallationChecksum { Algorithm = "unknown", Value = text, AppliesTo = "unclassified" };
            // A label wins over length: a 40-digit run beside "MD5" is named MD5, and an
            // unlabelled 8-digit run is taken as CRC32.
            var algorithm = Regex.IsMatch(text, @"(?i)\bSHA[\s-]*256\b") ? "SHA-256" : Regex.IsMatch(text, @"(?i)\bCRC[\s-]*32\b") ? "CRC32" : Regex.IsMatch(text, @"(?i)\bSHA[\s-]*1\b") ? "SHA-1" : Regex.IsMatch(text, @"(?i)\bMD5\b") ? "MD5" : match.Length == 64 ? "SHA-256" : match.Length == 40 ? "SHA-1" : match.Length == 32 ? "MD5" : match.Length == 16 ? "module-hash (unverified)" : "CRC32";
            // Example: "SHA256: <64 hex> game.exe" loses its hash and label, leaving "game.exe"
            // after trimming.
            var applies = Regex.Replace(text.Remove(match.Index, match.Length), @"(?i)\b(?:SHA[\s-]*256|SHA[\s-]*1|CRC[\s-]*32|MD5)\b", "").Trim(' ', ':', '-', '(', ')', '\t');
            return new InstallationChecksum { Algorithm = algorithm, Value = match.Value, AppliesTo = applies };
        }
        if (reader.TokenType != JsonTokenType.StartObject) throw new JsonException("Expected a checksum text or object.");
        // ParseValue moves the reader past the whole object, as the converter contract requires.
        using var document = JsonDocument.ParseValue(ref reader);
        var element = document.RootElement;
        return new InstallationChecksum
        {
            Algorithm = Value(element, "algorithm"),
            Value = Value(element, "value"),
            AppliesTo = Value(element, "appliesTo")
        };
    }

    public override void Write(Utf8JsonWriter writer, InstallationChecksum value, JsonSerializerOptions options)
    {
        writer.WriteStartObject();
        writer.WriteString("algorithm", value.Algorithm);
        writer.WriteString("value", value.Value);
        writer.WriteString("appliesTo", value.AppliesTo);
        writer.WriteEndObject();
    }

    /// <summary>
    /// Returns the first property matching case-insensitively, non-string values as raw JSON text,
    /// and "" when absent.
    /// </summary>
    internal static string Value(JsonElement element, string name)
    {
        foreach (var property in element.EnumerateObject())
            if (property.Name.Equals(name, StringComparison.OrdinalIgnoreCase)) return property.Value.ValueKind == JsonValueKind.String ? property.Value.GetString() ?? "" : property.Value.ToString();
        return "";
    }
}

[JsonConverter(typeof(InstallationChecksumJsonConverter))]
public sealed record InstallationChecksum
{
    public string Algorithm { get; init; } = "";
    public string Value { get; init; } = "";
    public string AppliesTo { get; init; } = "";
}
