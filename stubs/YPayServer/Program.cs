// Stand-in for the payment server: serves PaymentServer on the loopback prefix given as the one
// argument, such as http://127.0.0.1:5080/, until the process is stopped.
using YPayServer;

if (args.Length != 1)
{
    Console.Error.WriteLine("usage: YPayServer http://127.0.0.1:5080/");
    return 2;
}

using var server = new PaymentServer(args[0]);
server.Start();
Console.WriteLine($"YPay stand-in listening on {args[0]}");
Thread.Sleep(Timeout.Infinite);
return 0;
