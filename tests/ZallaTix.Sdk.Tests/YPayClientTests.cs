/*
 * Each test binds a PaymentServer to a free loopback port and calls it through a real YPayClient
 * built on GenericHttpClient. Assertions check both the parsed response and the server's recorded
 * Requests, including the JSON body fields and headers. NewOrder creates a PENDING order, and
 * MarkPaid changes the order's state on the server so the status, refund and rollback transitions
 * can be exercised.
 */
using System.Net;
using System.Net.Sockets;
using Clients.General.HttpClient;
using Serilog;
using Xunit;
using YPayServer;
using ZallaTix.Sdk.Models;
using ZallaTix.Sdk.Services;

namespace ZallaTix.Sdk.Tests;

/// <summary>
/// YPayClient as a caller creates it, against the stand-in payment server on loopback.
/// </summary>
public sealed class YPayClientTests : IDisposable
{
    private readonly PaymentServer _server;
    private readonly YPayConfiguration _configuration;

    public YPayClientTests()
    {
        // Binding to port 0 makes the operating system choose a free port. The listener is stopped
        // right away so that PaymentServer can bind that same port.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint) listener.LocalEndpoint).Port;
        listener.Stop();

        // This is kept as a mutable field so a test can change it, for example clearing the token,
        // before calling Client().
        _configuration = new YPayConfiguration
        {
            Server = $"http://127.0.0.1:{port}",
            AuthorizationToken = "merchant-key",
            SoftwareAuthorization = "till-key"
        };
        _server = new PaymentServer($"http://127.0.0.1:{port}/");
        _server.Start();
    }

    public void Dispose() => _server.Dispose();

    /// <summary>
    /// Each call builds a new client from the configuration's current values.
    /// </summary>
    private YPayClient Client() =>
        new(new LoggerConfiguration().CreateLogger(), options => new GenericHttpClient(options), _configuration);

    private string NewOrder(YPayClient client)
    {
        var id = Guid.NewGuid().ToString();
        // Passes null for the session and cashier, which shows that an order can be created
        // without a session.
        Assert.Equal("PENDING", client.Pay(id, null, "pos-1", null, 150.5m, "p.on/order").Data!.Status);
        return id;
    }

    [Fact]
    public void StartSessionGivesAQuickpayId()
    {
        var session = Client().StartSession(null, "p.on/session");

        Assert.Equal(200, session.StatusCode);
        Assert.True(Guid.TryParse(session.Data!.QuickpayId, out _));
        // Single() also proves that StartSession sends exactly one request.
        Assert.Equal("p.on/session", (string?) _server.Requests.Single().Body!["cpqrPayload"]);
    }

    [Fact]
    public void PayWithTheSessionGivesAnUnpaidOrderAndSendsPayloadAmountAndBothHeaders()
    {
        var client = Client();
        var quickpayId = client.StartSession(null, "p.on/pay").Data!.QuickpayId;

        var payment = client.Pay("order-1", quickpayId, "pos-1", "cashier-1", 1234.5m, "p.on/pay");

        Assert.Equal("success", payment.Status);
        Assert.Equal("order-1", payment.Data!.OrderId);
        Assert.Equal("PENDING", payment.Data.Status);
        var sent = _server.Requests.Last();
        Assert.Equal("p.on/pay", (string?) sent.Body!["payload"]);
        // The decimal 1234.5m reaches the server as the string "1234.5".
        Assert.Equal("1234.5", (string?) sent.Body["amount"]);
        Assert.Equal(quickpayId, (string?) sent.Body["quickpayId"]);
        // The merchant token is sent with an "Api-Key " prefix, while the software key is sent as
        // is.
        Assert.Equal("Api-Key merchant-key", sent.Headers["Authorization"]);
        Assert.Equal("till-key", sent.Headers["Software-Authorization"]);
    }

    [Fact]
    public void CheckStatusGivesPendingThenPaidOnceTheOrderIsPaid()
    {
        var client = Client();
        var id = NewOrder(client);

        Assert.Equal("PENDING", client.CheckStatus(id).Data!.Status);
        _server.MarkPaid(id);
        Assert.Equal("PAID", client.CheckStatus(id).Data!.Status);
    }

    [Fact]
    public void RefundOfAPaidOrder()
    {
        var client = Client();
        var id = NewOrder(client);
        _server.MarkPaid(id);

        var refund = client.Refund(id, 50.25m);

        // Refunding 50.25 of a 150.5 order is only part of the total, so the order becomes
        // partially refunded.
        Assert.Equal("PARTIALLY_REFUNDED", refund.Data!.Status);
        Assert.Equal("50.25", (string?) _server.Requests.Last().Body!["refundAmount"]);
    }

    [Fact]
    public void RollbackOfAnUnpaidOrder()
    {
        var client = Client();
        var id = NewOrder(client);

        Assert.Equal("CANCELLED", client.Rollback(id).Data!.Status);
    }

    [Fact]
    public async Task SendClientInfoSendsTheNormalisedPhoneAndNoBlankEmailOrCode()
    {
        // A whitespace-only email and an empty code are both left out of the body entirely rather
        // than sent blank.
        await Client().SendClientInfo("8 (916) 123-45-67", " ", "");

        var body = _server.Requests.Single().Body!;
        Assert.Equal("+79161234567", (string?) body["phone"]);
        Assert.False(body.ContainsKey("email"));
        Assert.False(body.ContainsKey("code"));
    }

    [Fact]
    public void CheckStatusOfAnUnknownOrderGives404WithTheReason()
    {
        var status = Client().CheckStatus("no-such-order");

        Assert.Equal(404, status.StatusCode);
        // On an error status the reason text comes through and Data stays null.
        Assert.Equal("Order not found", status.Reason);
        Assert.Null(status.Data);
    }

    [Fact]
    public void StartSessionWithAnEmptyTokenGivesNullAndSendsNothing()
    {
        _configuration.AuthorizationToken = "";

        // StartSession with an empty token returns null before any request is sent. Pay behaves
        // differently, as the next test shows.
        Assert.Null(Client().StartSession(null, "p.on/session"));
        Assert.Empty(_server.Requests);
    }

    [Fact]
    public void AWrongAuthorizationGives401()
    {
        _configuration.AuthorizationToken = "";

        // With an empty token Pay still sends the request, and it reports the server's 401 with
        // the status "fail".
        var payment = Client().Pay("order-2", null, "pos-1", null, 10m, "p.on/pay");

        Assert.Equal(401, payment.StatusCode);
        Assert.Equal("fail", payment.Status);
    }
}
