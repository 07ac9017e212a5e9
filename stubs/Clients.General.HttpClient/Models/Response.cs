// Stand-in for the HTTP client's response.
using System;
using System.Net;

namespace Clients.General.HttpClient.Models;

public class Response<T>
{
    public bool IsSuccess { get; set; }

    /// <summary>
    /// Zero when no response arrived.
    /// </summary>
    public HttpStatusCode StatusCode { get; set; }

    /// <summary>
    /// The body read as T (as it is, for string); set only on success.
    /// </summary>
    public T Body { get; set; } = default!;

    public string? BodyRaw { get; set; }

    /// <summary>
    /// What went wrong: the failure, or an HttpRequestException for a non-success status.
    /// </summary>
    public Exception? Exception { get; set; }
}
