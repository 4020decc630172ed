/*
 * Links two pseudo-terminals with socat in a fresh temporary directory and opens end B at 9600
 * baud. Unless standIn is false, a SerialDevices.Line answers on B from a background thread.
 */
using System.Diagnostics;
using System.IO.Ports;

namespace Leader.Tests.Devices;

/// <summary>
/// A socat pseudo-terminal pair: the program talks on A; the stand-in (stubs/SerialDevices), when
/// asked for, answers on B.
/// </summary>
sealed class DeviceLine : IDisposable
{
    readonly Process _socat;
    readonly CancellationTokenSource _cts = new();
    readonly Thread _thread;
    public string A { get; }
    public string B { get; }
    public SerialPort PortB { get; }
    public SerialDevices.Line Devices { get; } = new();

    public DeviceLine(bool standIn = true)
    {
        var dir = Directory.CreateTempSubdirectory("serial").FullName;
        (A, B) = (Path.Combine(dir, "A"), Path.Combine(dir, "B"));
        _socat = Process.Start(new ProcessStartInfo("socat", $"pty,raw,echo=0,link={A} pty,raw,echo=0,link={B}"))!;
        // Waits up to 100 × 20 ms, two seconds, for socat to create both links.
        for (int i = 0; i < 100 && !(File.Exists(A) && File.Exists(B)); i++)
            Thread.Sleep(20);
        PortB = new SerialPort(B, 9600);
        PortB.Open();
        if (!standIn)
            return;
        Devices.Scales[1] = new() { Load = 125.4 };
        Devices.Scales[2] = new() { Load = 80 };
        Devices.HotWater.SiteId = 3;
        // Inputs 5 sets bits 0 and 2.
        Devices.HotWater.Inputs = 5;
        _thread = new Thread(() => Devices.Run(PortB, _cts.Token)) { IsBackground = true };
        _thread.Start();
    }

    public void Dispose()
    {
        // Run stops within its 20 ms read timeout once cancelled, and the thread is joined before
        // the port it reads is disposed.
        _cts.Cancel();
        _thread?.Join();
        PortB.Dispose();
        _socat.Kill();
        _socat.WaitForExit();
    }
}
