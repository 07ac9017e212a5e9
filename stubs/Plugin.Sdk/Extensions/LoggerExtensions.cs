// Stand-in for the plugin kit's logger extensions.
using Serilog;

namespace Plugin.Sdk.Extensions;

public static class LoggerExtensions
{
    /// <summary>
    /// The logger with its events marked (property SkipSentry) so that an error tracker leaves them out.
    /// </summary>
    public static ILogger WithoutSentry(this ILogger logger) => logger.ForContext("SkipSentry", true);
}
