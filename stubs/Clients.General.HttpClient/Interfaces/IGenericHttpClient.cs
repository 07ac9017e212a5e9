// Stand-in for the HTTP client's interface.
using System;
using System.Threading;
using System.Threading.Tasks;
using Clients.General.HttpClient.Models;
using Clients.General.HttpClient.Models.Configurations;

namespace Clients.General.HttpClient.Interfaces;

public interface IGenericHttpClient
{
    delegate IGenericHttpClient Factory(HttpClientOptions options);

    /// <summary>
    /// Sends the request that configure fills in. Never throws: a failure, and a non-success
    /// status, is told by IsSuccess and Exception.
    /// </summary>
    Task<Response<T>> ExecuteAsync<T>(Action<HttpRequest> configure, CancellationToken cancellationToken = default);
}
