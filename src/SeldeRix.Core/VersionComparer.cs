/*
 * Parses and orders version strings of the form major.minor.patch with an optional hyphen-led
 * pre-release tag. Compare parses both sides and throws FormatException if either fails to parse.
 * It then compares the numbers in order, ranks a release above a pre-release, and hands two tags
 * to ComparePreRelease. That method walks the dot-separated identifiers through CompareIdentifier.
 */
using System.Text.RegularExpressions;
namespace SeldeRix.Core;
public static class VersionComparer
{
    public sealed record Parsed(int Major, int Minor, int Patch, string? PreRelease);
    public static Parsed? TryParse(string value)
    {
        if (string.IsNullOrWhiteSpace(value)) return null;
        // The input is trimmed and the pattern is anchored, so "1.2.3+build" or "1.2" returns
        // null. A digit run too large for int makes int.Parse throw instead.
        var match=Regex.Match(value.Trim(),@"^(\d+)\.(\d+)\.(\d+)(?:-([0-9A-Za-z.-]+))?$",RegexOptions.CultureInvariant);
        return match.Success ? new(int.Parse(match.Groups[1].Value),int.Parse(match.Groups[2].Value),int.Parse(match.Groups[3].Value),match.Groups[4].Success?match.Groups[4].Value:null) : null;
    }
    public static int Compare(string left,string right)
    {
        var a=TryParse(left)??throw new FormatException(left); var b=TryParse(right)??throw new FormatException(right);
        var diff=a.Major.CompareTo(b.Major); if(diff!=0)return diff;
        diff=a.Minor.CompareTo(b.Minor); if(diff!=0)return diff;
        diff=a.Patch.CompareTo(b.Patch); if(diff!=0)return diff;
        if(a.PreRelease==null && b.PreRelease==null)return 0;
        // For equal numbers, a version with no tag ranks higher, so "1.0.0" against "1.0.0-rc.1"
        // gives 1.
        if(a.PreRelease==null)return 1;
        if(b.PreRelease==null)return -1;
        return ComparePreRelease(a.PreRelease,b.PreRelease);
    }
    static int ComparePreRelease(string left,string right)
    {
        var al=left.Split('.'); var bl=right.Split('.');
        for(var i=0;i<Math.Max(al.Length,bl.Length);i++)
        {
            // When one list runs out with all earlier identifiers equal, it ranks lower: "alpha"
            // is below "alpha.1".
            if(i>=al.Length)return -1; if(i>=bl.Length)return 1;
            var compared=CompareIdentifier(al[i],bl[i]);
            if(compared!=0)return compared;
        }
        return 0;
    }
    static int CompareIdentifier(string left,string right)
    {
        // Numbers compare by value ("2" is below "10"), and a numeric identifier ranks below any
        // non-numeric one.
        if(int.TryParse(left,out var li)&&int.TryParse(right,out var ri))return li.CompareTo(ri);
        if(int.TryParse(left,out _))return -1;
        if(int.TryParse(right,out _))return 1;
        // Letters followed by digits compare by letters case-insensitively, then by number, so
        // "rc2" is below "rc10".
        var lm=Regex.Match(left,@"^([A-Za-z-]+)(\d+)$");
        var rm=Regex.Match(right,@"^([A-Za-z-]+)(\d+)$");
        if(lm.Success && rm.Success)
        {
            var text=string.Compare(lm.Groups[1].Value,rm.Groups[1].Value,StringComparison.OrdinalIgnoreCase);
            if(text!=0)return text;
            return int.Parse(lm.Groups[2].Value).CompareTo(int.Parse(rm.Groups[2].Value));
        }
        return string.Compare(left,right,StringComparison.OrdinalIgnoreCase);
    }
}
