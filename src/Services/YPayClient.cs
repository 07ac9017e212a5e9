/*
 * Calls a merchant cash-register HTTP API for QR payments: starting a session, paying, checking
 * status, refunding, deactivating and sending client contact details. Every request sends the same
 * two headers built from YPayConfiguration. Paths are relative to the configured server, through
 * one IGenericHttpClient created in the constructor. The synchronous methods block on ExecuteAsync
 * and return the typed body on success. On failure they rebuild the body from the raw response
 * text and attach the HTTP status code. Exceptions are logged, and the result is the raw body
 * converted the same way, or null when no response arrived. SendClientInfo is async and only logs
 * failures.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Clients.General.HttpClient;
using Clients.General.HttpClient.Extensions;
using Clients.General.HttpClient.Interfaces;
using Clients.General.HttpClient.Models.Configurations;
using Plugin.Sdk.Extensions;
using Serilog;
using ZallaTix.Sdk.Extensions;
using ZallaTix.Sdk.Interfaces;
using ZallaTix.Sdk.Models;
using ZallaTix.Sdk.Models.YandexModels;

namespace ZallaTix.Sdk.Services;

/// <inheritdoc />
public class YPayClient : IYPayClient
{
    /// <summary>
    /// Creates a payment order from a CPQR payload; Pay POSTs here.
    /// </summary>
    private const string PaymentPath =
        "/api/merchant/cash-register/v1/orders/cpqr";

    /// <summary>
    /// The {0} placeholder is filled by string.Format with the transaction id, e.g. "abc" gives
    /// ".../orders/abc". RefundPath and RollbackPath work the same way.
    /// </summary>
    private const string StatusPath =
        "/api/merchant/cash-register/v1/orders/{0}";

    private const string RefundPath =
        "/api/merchant/cash-register/v1/orders/{0}/refund";

    /// <summary>
    /// SendClientInfo POSTs client contact details here.
    /// </summary>
    private const string ResolvePath =
        "/api/merchant/cash-register/v1/quickpay/resolve";

    private const string RollbackPath =
        "/api/merchant/cash-register/v1/orders/{0}/deactivate";

    private readonly ILogger                  _logger;
    /// <summary>
    /// One client serves every call; its base URL and timeout are fixed at construction.
    /// </summary>
    private readonly IGenericHttpClient        _httpClient;
    private readonly YPayConfiguration        _configuration;

    /// <inheritdoc />
    public YPayClient(ILogger logger, IGenericHttpClient.Factory factory, YPayConfiguration configuration)
    {
        _configuration = configuration;
        // Paths below are appended to configuration.Server. The 20-second timeout applies per
        // request, alongside each method's cancellation token.
        var clientOptions = new HttpClientOptions
        {
            BaseUrl = _configuration.Server,
            Timeout = 20.Seconds(),
        };
        
        _logger  = logger;
        _httpClient   = factory.Invoke(clientOptions);
    }

    /// <inheritdoc />
    public Response<PaymentResponse> Pay(string zallaTixTransactionId, string? quickpayId, string posId, string? cachierId, decimal sum, string cpqrPayload, CancellationToken cancellationToken = default)
    {
        // Declared before the try so the catch can still convert the raw body when the exception
        // came after the response arrived.
        Clients.General.HttpClient.Models.Response<Response<PaymentResponse>>? result = null;
        try
        {
            // The order carries the caller's transaction id, asks for one receipt, and sends the
            // optional quickpay and cashier ids as given.
            var request = new Order(zallaTixTransactionId, sum, desiredNumberOfReceipts: 1, payload: cpqrPayload,
                quickpayId: quickpayId, posId: posId, cashierId: cachierId);
            // .Result blocks the calling thread until the request finishes. A faulted task throws
            // an AggregateException, which the catch handles.
            result = _httpClient.ExecuteAsync<Response<PaymentResponse>>(r =>
            {
                r.Body = request;
                r.ContentType = ContentType.Json;
                r.Method = HttpMethod.Post;
                r.Path = PaymentPath;
                r.Headers = new Dictionary<string, object>
                {
                    { "Authorization", $"Api-Key {_configuration.AuthorizationToken}" },
                    { "Software-Authorization", _configuration.SoftwareAuthorization }
                };
            }, cancellationToken).Result;
            if (result.IsSuccess)
            {
                return result.Body;
            }
            
            // On a non-success status, e.g. 400, the raw text is passed through ConvertTo with a
            // new Response instance. StatusCode is set to 400 so callers can tell the error kind.
            result.Body = result.BodyRaw.ConvertTo(new Response<PaymentResponse>());
            result.Body.StatusCode = (int) result.StatusCode;
            return result.Body;
        }
        catch (Exception e)
        {
            _logger.Error(e, "Pay Error");
            // If the request itself threw, result is null and so is the return value. Otherwise
            // the raw body is converted without a status code.
            return result?.BodyRaw.ConvertTo(new Response<PaymentResponse>());
        }
    }

    /// <inheritdoc />
    public Response<StatusResponse> CheckStatus(string zallaTixTransactionId, CancellationToken cancellationToken = default)
    {
        Clients.General.HttpClient.Models.Response<Response<StatusResponse>>? result = null;
        try
        {
            result = _httpClient.ExecuteAsync<Response<StatusResponse>>(r =>
            {
                r.Method = HttpMethod.Get;
                // A GET with no body; the order is identified only by the id in the path.
                r.Path = string.Format(StatusPath, zallaTixTransactionId);
                r.Headers = new Dictionary<string, object>
                {
                    { "Authorization", $"Api-Key {_configuration.AuthorizationToken}" },
                    { "Software-Authorization", _configuration.SoftwareAuthorization }
                };
            }, cancellationToken).Result;

            if (result.IsSuccess)
            {
                return result.Body;
            }

            result.Body = result.BodyRaw.ConvertTo(new Response<StatusResponse>());
            result.Body.StatusCode = (int) result.StatusCode;
            return result.Body;
        }
        catch (Exception e)
        {
            _logger.Error(e, "Pay Error");
            return result?.BodyRaw.ConvertTo(new Response<StatusResponse>());
        }
    }

    /// <inheritdoc />
    public Response<RefundResponse> Refund(string zallaTixTransactionId, decimal sum, CancellationToken cancellationToken = default)
    {
        Clients.General.HttpClient.Models.Response<Response<RefundResponse>>? result = null;
        try
        {
            result = _httpClient.ExecuteAsync<Response<RefundResponse>>(r =>
            {
                // Each call gets a fresh Guid as the external operation id, so repeated calls are
                // separate operations to the server. The invariant culture formats 1234.50m as
                // "1234.50" on any locale, never "1234,50".
                r.Body = new RefundRequest
                {
                    ExternalOperationId = Guid.NewGuid().ToString(),
                    RefundAmount = sum.ToString(CultureInfo.InvariantCulture)
                };

                // Refunds are sent as PUT with a JSON body.
                r.Method = HttpMethod.Put;
                r.Path = string.Format(RefundPath, zallaTixTransactionId);
                r.ContentType = ContentType.Json;
                r.Headers = new Dictionary<string, object>
                {
                    { "Authorization", $"Api-Key {_configuration.AuthorizationToken}" },
                    { "Software-Authorization", _configuration.SoftwareAuthorization }
                };
            }, cancellationToken).Result;

            if (result.IsSuccess)
            {
                return result.Body;
            }

            result.Body = result.BodyRaw.ConvertTo(new Response<RefundResponse>());
            result.Body.StatusCode = (int) result.StatusCode;
            return result.Body;
        }
        catch (Exception e)
        {
            _logger.Error(e, "Pay Error");
            return result?.BodyRaw.ConvertTo(new Response<RefundResponse>());
        }
    }

    /// <inheritdoc />
    public Response<RollbackResponse> Rollback(string zallaTixTransactionId, CancellationToken cancellationToken = default)
    {
        Clients.General.HttpClient.Models.Response<Response<RollbackResponse>>? result = null;
        try
        {
            result = _httpClient.ExecuteAsync<Response<RollbackResponse>>(r =>
            {
                // A POST with no body; the order to deactivate is named only in the path.
                r.Method = HttpMethod.Post;
                r.Path = string.Format(RollbackPath, zallaTixTransactionId);
                r.Headers = new Dictionary<string, object>
                {
                    { "Authorization", $"Api-Key {_configuration.AuthorizationToken}" },
                    { "Software-Authorization", _configuration.SoftwareAuthorization }
                };
            }, cancellationToken).Result;
            if (result.IsSuccess)
            {
                return result.Body;
            }
        
            result.Body = result.BodyRaw.ConvertTo(new Response<RollbackResponse>());
            result.Body.StatusCode = (int) result.StatusCode;
            return result.Body;
        }
        catch (Exception e)
        {
            _logger.Error(e, "Pay Error");
            return result?.BodyRaw.ConvertTo(new Response<RollbackResponse>());
        }
    }

    /// <inheritdoc />
    public async Task SendClientInfo(string clientPhone, string? clientEmail = null, string? code = null,
        CancellationToken cancellationToken = default)
    {
        try
        {
            _logger.Verbose("Sending client info: {0}", _configuration.Server);

            // With an empty token the method returns without sending anything and without
            // throwing.
            if (string.IsNullOrEmpty(_configuration.AuthorizationToken))
            {
                _logger.WithoutSentry().Error("Авторизационный токен пуст, отправка запроса пропущена");
                return;
            }

            var headers = new Dictionary<string, object>
            {
                { "Authorization", $"Api-Key {_configuration.AuthorizationToken}" },
                { "Software-Authorization", _configuration.SoftwareAuthorization }
            };
            
            // Awaited rather than blocked on, unlike the other methods.
            var response = await _httpClient.ExecuteAsync<string>(r =>
            {
                r.Method = HttpMethod.Post;
                r.Path = ResolvePath;
                r.Headers = headers;
                r.ContentType = ContentType.Json;
                // Blank code or email are sent as null. The phone goes through NormalizePhone
                // before sending.
                r.Body = new ResolveRequest
                {
                    Code = string.IsNullOrWhiteSpace(code) ? null : code,
                    Email = string.IsNullOrWhiteSpace(clientEmail) ? null : clientEmail,
                    Phone = clientPhone.NormalizePhone()
                };
            }, cancellationToken);
            
            // Rethrows the client's exception so the catch below logs it. The caller never sees
            // the failure.
            if (!response.IsSuccess)
            {
                throw response.Exception;
            }
        }
        catch (Exception e)
        {
            _logger.Error(e, "Check status Error");
        }
        
    }

    /// <inheritdoc />
    public Response<StartSessionResponse> StartSession(Guid? id, string cpqrPayload, CancellationToken cancellationToken = default)
    {
        Clients.General.HttpClient.Models.Response<Response<StartSessionResponse>>? result = null;
        // Both tokens must be non-empty. Otherwise null is returned without a request, so callers
        // must handle a null result.
        if (string.IsNullOrEmpty(_configuration.AuthorizationToken))
        {
            _logger.WithoutSentry().Error("Авторизационный токен пуст, создание сессии пропущено");
            return null!;
        }

        if (string.IsNullOrEmpty(_configuration.SoftwareAuthorization))
        {
             _logger.WithoutSentry().Error("Авторизационный токен кассового ПО пуст, создание сессии пропущено");
             return null!;
        }

        try
        {
            result = _httpClient.ExecuteAsync<Response<StartSessionResponse>>(r =>
            {
                r.Method = HttpMethod.Post;
                r.Path = "/api/merchant/cash-register/v1/cpqr/start-session";
                r.ContentType = ContentType.Json;
                // QuickpayId may be null; the payload is sent as received.
                r.Body = new StartSessionRequest
                {
                    CpqrPayload = cpqrPayload,
                    QuickpayId = id
                };
                r.Headers = new Dictionary<string, object>
                {
                    { "Authorization", $"Api-Key {_configuration.AuthorizationToken}" },
                    { "Software-Authorization", _configuration.SoftwareAuthorization }
                };
            }, cancellationToken).Result;
            // Unlike the other methods, the success path also stamps the HTTP status code onto the
            // body.
            if (result.IsSuccess)
            {
                result.Body.StatusCode = (int) result.StatusCode;
                return result.Body;
            }

            result.Body = result.BodyRaw.ConvertTo(new Response<StartSessionResponse>());
            result.Body.StatusCode = (int) result.StatusCode;
            return result.Body;
        }
        catch (Exception e)
        {
            _logger.Error(e, "StartSession Error");
            // Same fallback as the other methods: null if no response arrived, else the converted
            // raw body.
            return result?.BodyRaw.ConvertTo(new Response<StartSessionResponse>());
        }
    }
}
