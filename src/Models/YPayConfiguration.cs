namespace ZallaTix.Sdk.Models;

/// <summary>
/// Settings of the QR payment service and of its scanner.
/// </summary>
public class YPayConfiguration
{
    /// <summary>
    /// The scanner's serial port; none is opened while it is empty.
    /// </summary>
    public string SerialPortName { get; set; } = string.Empty;

    /// <summary>
    /// Base URL of the payment server.
    /// </summary>
    public string Server { get; set; } = string.Empty;

    /// <summary>
    /// The merchant's API key, sent as "Authorization: Api-Key ...".
    /// </summary>
    public string AuthorizationToken { get; set; } = string.Empty;

    /// <summary>
    /// The till software's key, sent as "Software-Authorization".
    /// </summary>
    public string SoftwareAuthorization { get; set; } = string.Empty;

    public string BranchId { get; set; } = string.Empty;

    public string OrderPrefix { get; set; } = string.Empty;
}
