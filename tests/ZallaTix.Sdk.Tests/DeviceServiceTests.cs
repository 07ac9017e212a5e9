/*
 * Tests DeviceService against pairs of linked pseudo-terminals that socat creates inside a
 * temporary folder owned by this test instance. StartPair starts socat and waits until both link
 * files exist. Scans subscribes to ScanReceived, makes the scanner end write, and waits for the
 * expected number of values. IsOpenHere inspects /proc/self/fd to see whether the service still
 * holds a device open. Dispose stops every socat before it deletes the folder, so the tests need
 * Linux and socat on the PATH.
 */
using System.Diagnostics;
using Serilog;
using Xunit;
using ZallaTix.Sdk.Models;
using ZallaTix.Sdk.Services;

namespace ZallaTix.Sdk.Tests;

/// <summary>
/// DeviceService over the scanner's stand-in: a socat pseudo-terminal pair, where what is written to
/// one end is read on the other.
/// </summary>
public sealed class DeviceServiceTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own folder and the link
    /// names "a" and "b" never collide between tests.
    /// </summary>
    private readonly string _folder = Directory.CreateTempSubdirectory("scanner").FullName;
    private readonly List<Process> _socats = [];

    public void Dispose()
    {
        foreach (var socat in _socats)
        {
            Process.GetProcessById(socat.Id).Kill();
            // Waiting for socat to exit before the recursive delete means the folder is deleted
            // after socat has stopped, not while it is still running.
            socat.WaitForExit();
        }

        Directory.Delete(_folder, true);
    }

    /// <summary>
    /// Starts a socat pair and gives the port that DeviceService opens and the end that the test writes to.
    /// </summary>
    private (string Port, string Scanner) StartPair(string name)
    {
        var port = Path.Combine(_folder, name);
        var scanner = port + "-scanner";
        _socats.Add(Process.Start("socat", $"pty,raw,echo=0,link={port} pty,raw,echo=0,link={scanner}"));
        var started = Stopwatch.StartNew();
        // socat creates its links asynchronously, so this polls every 50 ms for up to 10 seconds.
        // After a timeout it still returns the paths, and the failure then shows up when the
        // service opens the port.
        while (!(File.Exists(port) && File.Exists(scanner)) && started.Elapsed < TimeSpan.FromSeconds(10))
        {
            Thread.Sleep(50);
        }

        return (port, scanner);
    }

    private static List<string> Scans(DeviceService service, int count, Action scan)
    {
        var scans = new List<string>();
        // The countdown reaches zero after exactly count values arrive. One more value would make
        // Signal throw inside the subscriber.
        using var arrived = new CountdownEvent(count);
        using var subscription = service.ScanReceived.Subscribe(value =>
        {
            // The subscriber can run on another thread, and the assertion message reads
            // scans.Count from the test thread.
            lock (scans)
            {
                scans.Add(value);
            }

            arrived.Signal();
        });
        // The write happens only after the subscription exists, so no line can arrive before
        // anyone is listening.
        scan();
        Assert.True(arrived.Wait(TimeSpan.FromSeconds(10)), $"only {scans.Count} of {count} scans arrived");
        return scans;
    }

    /// <summary>
    /// Whether this process holds the port's device open.
    /// </summary>
    private static bool IsOpenHere(string port)
    {
        // Follows the symlink chain to the real /dev/pts device, because that is the path the
        // descriptor links in /proc/self/fd point to.
        var device = new FileInfo(port).ResolveLinkTarget(true)!.FullName;
        return new DirectoryInfo("/proc/self/fd").GetFileSystemInfos().Any(fd => fd.LinkTarget == device);
    }

    private static DeviceService Create(string portName) =>
        new(new YPayConfiguration { SerialPortName = portName }, new LoggerConfiguration().CreateLogger());

    [Fact]
    public void EachLineOnTheConfiguredPortIsOneScanWithoutTheCarriageReturn()
    {
        var (port, scanner) = StartPair("a");
        using var service = Create(port);

        // A single write that holds two CRLF-terminated lines must come out as two separate scans.
        var scans = Scans(service, 2, () => File.AppendAllText(scanner, "p.on/first\r\ns.on/second\r\n"));

        Assert.Equal(["p.on/first", "s.on/second"], scans);
    }

    [Fact]
    public void UpdateScannerSubscriptionClosesTheFirstPortAndReadsTheSecondUntilDisposed()
    {
        var (first, _) = StartPair("a");
        var (second, scanner) = StartPair("b");
        using var service = Create(first);
        Assert.True(IsOpenHere(first));

        service.UpdateScannerSubscription(second);

        Assert.False(IsOpenHere(first));
        Assert.Equal(["p.on/second"], Scans(service, 1, () => File.AppendAllText(scanner, "p.on/second\r\n")));

        // Disposing explicitly here lets the test check that the second port is closed. The using
        // declaration disposes the service again when the method ends.
        service.Dispose();
        Assert.False(IsOpenHere(second));
    }

    [Fact]
    public void IsPortAvailableForTheOpenPortAndNotForAMissingOne()
    {
        var (port, _) = StartPair("a");
        using var service = Create(port);

        Assert.True(service.IsPortAvailable(port));
        Assert.False(service.IsPortAvailable(Path.Combine(_folder, "none")));
    }
}
