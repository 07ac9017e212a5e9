/*
 * Reads text lines from a serial-port scanner and republishes them on one observable that lasts
 * across reconnects. The constructor connects when the configuration names a port.
 * UpdateScannerSubscription disposes the previous subscription and subscribes to a fresh Connect
 * observable. Subscribing opens the port, starts a background read loop and returns a disposable
 * that closes the port. OnScan forwards each line into _scanReceived, so ScanReceived subscribers
 * keep working when the port changes. The _serialPort field is shared by Connect,
 * UpdateScannerSubscription and IsPortAvailable to tell whether a port is already open.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Plugin.Sdk.Extensions;
using Serilog;
using ZallaTix.Sdk.Interfaces;
using ZallaTix.Sdk.Models;

namespace ZallaTix.Sdk.Services;

public class DeviceService : IDeviceService
{
    private readonly ILogger _logger;
    /// <summary>
    /// Lives as long as the service, not a single connection, so consumers of ScanReceived never
    /// resubscribe after a port switch.
    /// </summary>
    private readonly Subject<string> _scanReceived = new();
    /// <summary>
    /// Disposing this runs the disposable returned from Connect, which closes the port.
    /// </summary>
    private IDisposable? _scannerSubscription;
    /// <summary>
    /// Overwritten by every Connect subscription and read by UpdateScannerSubscription and
    /// IsPortAvailable to detect an already open port.
    /// </summary>
    private SerialPort? _serialPort;

    public DeviceService(YPayConfiguration config, ILogger logger)
    {
        _logger = logger;

        // A null or empty name means no scanner is configured, so nothing is opened until
        // UpdateScannerSubscription is called.
        if (!string.IsNullOrEmpty(config.SerialPortName))
        {
            UpdateScannerSubscription(config.SerialPortName);
        }
    }

    public IObservable<string> ScanReceived => _scanReceived.AsObservable();

    public IReadOnlyList<string> GetAccessComPorts()
    {
        try
        {
            return SerialPort.GetPortNames();
        }
        catch (Exception e)
        {
            _logger.WithoutSentry().Error(e, "Ошибка при получении списка COM портов");
            // An empty list instead of an exception lets callers show no ports when enumeration
            // fails.
            return [];
        }
    }

    public void UpdateScannerSubscription(string portName, int bps = 9600, Parity parity = Parity.None,
        int dataBits = 8, StopBits stopBits = StopBits.One)
    {
        // Same name (case-insensitive, so "com3" matches "COM3") and open means already connected.
        // The other settings are not compared, so a new baud rate on the same open port has no
        // effect.
        if (_serialPort?.IsOpen == true && _serialPort.PortName.Equals(portName, StringComparison.OrdinalIgnoreCase))
        {
            return;
        }


        // The old port is closed before the new one opens, so switching to the same name doesn't
        // collide with the still-held port.
        _scannerSubscription?.Dispose();
        // Connect is lazy: the port is opened only here, when Subscribe runs the Observable.Create
        // body.
        _scannerSubscription = Connect(portName, bps, parity, dataBits, stopBits)
            .Subscribe(OnScan, OnError);
    }

    /// <summary>
    /// Reached when opening the port fails and observer.OnError is called. Read-loop errors are
    /// only logged inside the loop.
    /// </summary>
    private void OnError(Exception ex)
    {
        _logger.Error(ex, "[{service}] Scanner subscription error", nameof(DeviceService));
    }

    private void OnScan(string scanValue)
    {
        _scanReceived.OnNext(scanValue);
    }

    /// <summary>
    /// Выполняет подключение к переданному порту
    /// </summary>
    /// <param name="portName">Порт</param>
    /// <returns>Поток считывания сообщений со сканера. Для закрытия порта нужно отменить подписку</returns>
    private IObservable<string> Connect(string portName, int bps = 9600, Parity parity = Parity.None, int dataBits = 8, StopBits stopBits = StopBits.One)
    {
        // This body runs once per subscription, so each subscription creates its own SerialPort
        // and replaces _serialPort.
        return Observable.Create<string>(observer =>
        {
            _serialPort = new SerialPort(portName, bps, parity, dataBits, stopBits);
            try
            {
                _serialPort.Open();
                _logger.Information("[{service}] Connect to [{port}] port is success", nameof(DeviceService),
                    portName);
            }
            catch (Exception e)
            {
                _logger.Error(e, "[{service}] Connect to [{port}] port is error", nameof(DeviceService), portName);
                observer.OnError(e);
            }

            // The loop keeps to this connection's port: the field may hold a newer one by the time
            // the loop runs.
            var serialPort = _serialPort;

            // Observable.Start begins running at once on a background scheduler, so the blocking
            // read loop doesn't hold up Subscribe.
            Observable.Start(() =>
            {
                try
                {
                    // The loop ends when the port reports closed, or when ReadLine throws (it may
                    // throw if the port is closed mid-read), via the catch below.
                    while (serialPort.IsOpen)
                    {
                        // ReadLine blocks until the port's NewLine arrives. With the default "\n",
                        // a scanner sending "ABC\r\n" yields "ABC\r".
                        var readLine = serialPort.ReadLine();
                        // Trims the trailing carriage return, so "ABC\r" is published as "ABC".
                        // The log below still shows the raw line.
                        observer.OnNext(readLine.TrimEnd('\r'));
                        _logger.Information("[{service}] Read line: {data}", nameof(DeviceService), readLine);
                    }
                }
                catch (Exception e)
                {
                    // The observer is not notified here, so the stream just stops producing
                    // values.
                    _logger.Error(e, "[{service}] Read line: {error}", nameof(DeviceService), e.Message);
                }
            });


            // Runs when the subscription is disposed. The IsOpen check skips Close for a port that
            // never opened.
            return Disposable.Create(() =>
            {
                if (_serialPort.IsOpen)
                {
                    _serialPort.Close();
                    _logger.Information("[{service}] Close [{port}] port", nameof(DeviceService), portName);
                }

                _serialPort.Dispose();
            });
        });
    }
    
    /// <summary>
    /// Returns true at once for the currently open scanner port. Otherwise it probes by opening and
    /// closing a temporary port at bps (115200 by default). Any exception, such as the port being
    /// busy or absent, gives false and a warning.
    /// </summary>
    public bool IsPortAvailable(string portName, int bps = 115200)
    {
        try
        {
            if (
                !string.IsNullOrEmpty(_serialPort?.PortName)
                && _serialPort.PortName.Equals(portName, StringComparison.InvariantCultureIgnoreCase)
                && _serialPort.IsOpen
               )
            {
                return true;
            }
            
            // The using declaration disposes the probe port even when Open throws.
            using var serialPort = new SerialPort(portName, bps);
            serialPort.Open();
            serialPort.Close();
            return true;
        }
        catch (Exception ex)
        {
            _logger.WithoutSentry().Warning(ex, "Не удалось открыть подключение к порту - [{0}]", portName);
            return false;
        }
    }

    /// <summary>
    /// Closes the current port through its subscription. _scanReceived is not completed, so
    /// subscribers get no OnCompleted.
    /// </summary>
    public void Dispose()
    {
        _scannerSubscription?.Dispose();
    }
}
