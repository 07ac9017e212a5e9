using System;
using System.Collections.Generic;
using System.IO.Ports;

namespace ZallaTix.Sdk.Interfaces;

/// <summary>
/// A serial-port QR scanner: each line it reads is one scan.
/// </summary>
public interface IDeviceService : IDisposable
{
    /// <summary>
    /// One value a scan, carriage return stripped.
    /// </summary>
    IObservable<string> ScanReceived { get; }

    /// <summary>
    /// The serial ports of this machine, or an empty list when they can't be read.
    /// </summary>
    IReadOnlyList<string> GetAccessComPorts();

    /// <summary>
    /// Opens the given port, closing the one open before.
    /// </summary>
    void UpdateScannerSubscription(string portName, int bps = 9600, Parity parity = Parity.None,
        int dataBits = 8, StopBits stopBits = StopBits.One);

    /// <summary>
    /// Tells whether the port can be opened.
    /// </summary>
    bool IsPortAvailable(string portName, int bps = 115200);
}
