namespace SeldeRix.Core;

public sealed class LauncherException(string code, string message) : Exception(message)
{
    public string Code { get; } = code;
}
