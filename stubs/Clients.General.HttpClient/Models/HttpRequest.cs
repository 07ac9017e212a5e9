// Stand-in for the HTTP client's request.
using System.Collections.Generic;
using System.Net.Http;

namespace Clients.General.HttpClient.Models;

public class HttpRequest
{
    public HttpMethod Method { get; set; } = HttpMethod.Get;

    /// <summary>
    /// Relative to the client's BaseUrl.
    /// </summary>
    public string Path { get; set; } = "";

    public Dictionary<string, object> Headers { get; set; } = new();

    public string ContentType { get; set; } = HttpClient.ContentType.Json;

    /// <summary>
    /// Sent as camelCase JSON; null sends no body.
    /// </summary>
    public object? Body { get; set; }
}
