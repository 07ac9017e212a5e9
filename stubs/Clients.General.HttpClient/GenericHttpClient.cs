// Stand-in for the HTTP client's implementation: a small working client over
// System.Net.Http.HttpClient.
using System;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Clients.General.HttpClient.Interfaces;
using Clients.General.HttpClient.Models;
using Clients.General.HttpClient.Models.Configurations;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Clients.General.HttpClient;

public class GenericHttpClient : IGenericHttpClient
{
    private static readonly JsonSerializerSettings BodySettings = new()
    {
        ContractResolver = new CamelCasePropertyNamesContractResolver(),
        NullValueHandling = NullValueHandling.Ignore
    };

    private readonly System.Net.Http.HttpClient _client;
    private readonly string _baseUrl;

    public GenericHttpClient(HttpClientOptions options)
    {
        _baseUrl = options.BaseUrl.TrimEnd('/');
        _client = new System.Net.Http.HttpClient { Timeout = options.Timeout };
    }

    /// <inheritdoc />
    public async Task<Response<T>> ExecuteAsync<T>(Action<HttpRequest> configure,
        CancellationToken cancellationToken = default)
    {
        var response = new Response<T>();
        try
        {
            var request = new HttpRequest();
            configure(request);

            using var message = new HttpRequestMessage(request.Method, _baseUrl + request.Path);
            foreach (var header in request.Headers)
            {
                message.Headers.TryAddWithoutValidation(header.Key, header.Value?.ToString());
            }

            if (request.Body != null)
            {
                message.Content = new StringContent(JsonConvert.SerializeObject(request.Body, BodySettings),
                    Encoding.UTF8, request.ContentType);
            }

            using var answer = await _client.SendAsync(message, cancellationToken).ConfigureAwait(false);
            response.StatusCode = answer.StatusCode;
            response.BodyRaw = await answer.Content.ReadAsStringAsync().ConfigureAwait(false);
            if (!answer.IsSuccessStatusCode)
            {
                response.Exception = new HttpRequestException(
                    $"{request.Method} {request.Path}: {(int) answer.StatusCode} {answer.ReasonPhrase}");
                return response;
            }

            response.Body = typeof(T) == typeof(string)
                ? (T) (object) response.BodyRaw
                : JsonConvert.DeserializeObject<T>(response.BodyRaw)!;
            response.IsSuccess = true;
        }
        catch (Exception e)
        {
            response.Exception = e;
        }

        return response;
    }
}
