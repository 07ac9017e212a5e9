using System;
using System.Globalization;

namespace ZallaTix.Sdk.Models.YandexModels;

/// <summary>
/// A new order paid by a scanned QR payload.
/// </summary>
public class Order
{
    public Order(string orderId, decimal sum, int desiredNumberOfReceipts, string payload, string? quickpayId,
        string posId, string? cashierId)
    {
        OrderId = orderId;
        Amount = sum.ToString(CultureInfo.InvariantCulture);
        DesiredNumberOfReceipts = desiredNumberOfReceipts;
        Payload = payload;
        QuickpayId = quickpayId;
        PosId = posId;
        CashierId = cashierId;
    }

    public string OrderId { get; }
    public string Amount { get; }
    public int DesiredNumberOfReceipts { get; }
    public string Payload { get; }
    public string? QuickpayId { get; }
    public string PosId { get; }
    public string? CashierId { get; }
}

public class RefundRequest
{
    public string? ExternalOperationId { get; set; }
    public string? RefundAmount { get; set; }
}

/// <summary>
/// The client's contacts; a null member is not sent.
/// </summary>
public class ResolveRequest
{
    public string? Code { get; set; }
    public string? Email { get; set; }
    public string? Phone { get; set; }
}

public class StartSessionRequest
{
    public string? CpqrPayload { get; set; }
    public Guid? QuickpayId { get; set; }
}
