// Stand-in for the HTTP client's extensions.
using System;
using Newtonsoft.Json;

namespace Clients.General.HttpClient.Extensions;

public static class Extensions
{
    public static TimeSpan Seconds(this int seconds) => TimeSpan.FromSeconds(seconds);

    /// <summary>
    /// Reads a raw JSON body into the type of the given instance; the instance itself when the body is
    /// empty or not JSON.
    /// </summary>
    public static T ConvertTo<T>(this string? raw, T instance)
    {
        if (string.IsNullOrWhiteSpace(raw))
        {
            return instance;
        }

        try
        {
            return JsonConvert.DeserializeObject<T>(raw!) ?? instance;
        }
        catch (JsonException)
        {
            return instance;
        }
    }
}
