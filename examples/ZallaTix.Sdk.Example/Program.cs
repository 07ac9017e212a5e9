// The caller's part, as a till plugin does it: each scan is checked, a payment session started,
// the order paid and its status read.
using System.Globalization;
using Clients.General.HttpClient;
using Serilog;
using ZallaTix.Sdk.Models;
using ZallaTix.Sdk.Services;

if (args.Length != 5)
{
    Console.Error.WriteLine("usage: ZallaTix.Sdk.Example <server> <scanner port> <sum> <api key> <software key>");
    return 2;
}

var configuration = new YPayConfiguration
{
    Server = args[0],
    SerialPortName = args[1],
    AuthorizationToken = args[3],
    SoftwareAuthorization = args[4]
};
var sum = decimal.Parse(args[2], CultureInfo.InvariantCulture);
var logger = new LoggerConfiguration().WriteTo.Console().CreateLogger();

var processor = new TransformerProcessor([new StringTransformer()]);
var client = new YPayClient(logger, options => new GenericHttpClient(options), configuration);
using var device = new DeviceService(configuration, logger);
using var scans = device.ScanReceived.Subscribe(scan =>
{
    var payload = processor.Process(scan);
    if (payload == "")
    {
        Console.WriteLine($"Unknown payload: {scan}");
        return;
    }

    var session = client.StartSession(null, payload);
    Console.WriteLine($"StartSession: StatusCode {session?.StatusCode}, quickpay id {session?.Data?.QuickpayId}");

    var orderId = Guid.NewGuid().ToString();
    var payment = client.Pay(orderId, session?.Data?.QuickpayId, Environment.MachineName, null, sum, payload);
    Console.WriteLine($"Pay: StatusCode {payment?.StatusCode}, order {orderId}, status {payment?.Data?.Status}");

    var status = client.CheckStatus(orderId);
    Console.WriteLine($"CheckStatus: StatusCode {status?.StatusCode}, status {status?.Data?.Status}");
});

Console.WriteLine("Waiting for scans; Enter ends.");
Console.ReadLine();
return 0;
