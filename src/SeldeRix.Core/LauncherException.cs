/*
 * Exception carrying a code, used as its message when none is given.
 */
namespace SeldeRix.Core;

public sealed class LauncherException(string code, string? message = null) : Exception(message ?? code)
{
    public string Code { get; } = code;
}
