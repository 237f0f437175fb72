/*
 * Tracks transferred bytes against an optional total and derives a clamped percentage.
 */
namespace SeldeRix.Core;
/// <summary>
/// A null or non-positive Total gives 0; 50 of 200 gives 25.
/// </summary>
public sealed record TransferProgress(long Bytes, long? Total, string Stage){public double Percent=>Total is > 0?Math.Clamp(Bytes*100d/Total.Value,0,100):0;}
