namespace ZallaTix.Sdk.Models.YandexModels;

/// <summary>
/// The server's answer: its status ("success" or "fail"), the reason of a failure and the data,
/// with the HTTP status code set by the client.
/// </summary>
public class Response<T>
{
    public int StatusCode { get; set; }
    public string? Status { get; set; }
    public string? Reason { get; set; }
    public T? Data { get; set; }
}

/// <summary>
/// An order's id and its status (PENDING, PAID, PARTIALLY_REFUNDED, REFUNDED, CANCELLED).
/// </summary>
public class OrderResponse
{
    public string? OrderId { get; set; }
    public string? Status { get; set; }
}

public class PaymentResponse : OrderResponse
{
}

public class StatusResponse : OrderResponse
{
}

public class RefundResponse : OrderResponse
{
}

public class RollbackResponse : OrderResponse
{
}

public class StartSessionResponse
{
    /// <summary>
    /// The session's quickpay id, which Pay takes.
    /// </summary>
    public string? QuickpayId { get; set; }
}
