// Stand-in for the till host's PluginContext: the host is not here, so its log writes to the
// standard error stream.
using System;

namespace Resto.Front.Api;

public static class PluginContext
{
    public static PluginLog Log { get; } = new();
}

public class PluginLog
{
    public void Error(string message, Exception exception)
    {
        Console.Error.WriteLine($"ERROR {message}: {exception}");
    }
}
