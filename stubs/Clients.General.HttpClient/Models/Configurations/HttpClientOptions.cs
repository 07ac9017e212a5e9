// Stand-in for the HTTP client's options.
using System;

namespace Clients.General.HttpClient.Models.Configurations;

public class HttpClientOptions
{
    /// <summary>
    /// Every request's Path is relative to it.
    /// </summary>
    public string BaseUrl { get; set; } = "";

    public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(100);
}
