using System;
using System.Threading;
using System.Threading.Tasks;
using ZallaTix.Sdk.Models.YandexModels;

namespace ZallaTix.Sdk.Interfaces;

/// <summary>
/// The payment server's merchant cash-register API.
/// </summary>
public interface IYPayClient
{
    /// <summary>
    /// Creates an order paid by the scanned payload.
    /// </summary>
    Response<PaymentResponse> Pay(string zallaTixTransactionId, string? quickpayId, string posId, string? cachierId,
        decimal sum, string cpqrPayload, CancellationToken cancellationToken = default);

    /// <summary>
    /// Reads the status of an order.
    /// </summary>
    Response<StatusResponse> CheckStatus(string zallaTixTransactionId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Refunds the sum of a paid order.
    /// </summary>
    Response<RefundResponse> Refund(string zallaTixTransactionId, decimal sum, CancellationToken cancellationToken = default);

    /// <summary>
    /// Deactivates an unpaid order.
    /// </summary>
    Response<RollbackResponse> Rollback(string zallaTixTransactionId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Sends the client's contacts.
    /// </summary>
    Task SendClientInfo(string clientPhone, string? clientEmail = null, string? code = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Starts a payment session for the scanned payload.
    /// </summary>
    Response<StartSessionResponse> StartSession(Guid? id, string cpqrPayload, CancellationToken cancellationToken = default);
}
