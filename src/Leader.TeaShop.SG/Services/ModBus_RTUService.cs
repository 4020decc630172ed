using System.Collections.Concurrent;
using System.IO.Ports;
using Microsoft.Extensions.Configuration;
using Leader.Robotic.Common;

namespace Leader.Services;

/// <summary>
/// The D800 weighing scales on one Modbus RTU line, one scale per station id.
/// </summary>
public class ModBus_RTUService : SerialPortBase
{
    // The scale's register map as this service uses it (its own choice; the stand-in in
    // stubs/SerialDevices keeps the same): the net weight is a signed 32-bit value in tenths of a
    // gram, high word first; writing 1 to the zero register zeroes the scale.
    public const ushort WeightRegister = 0x0000;
    public const ushort ZeroRegister = 0x0010;
    public const double WeightUnit = 0.1;

    public ModBus_RTUService(MainService main) : base(main.GetService<IConfiguration<ModBus_RTUService>>()) { }

    /// <summary>The last weight read per station.</summary>
    public ConcurrentDictionary<int, double> Scales { get; } = new();

    public bool ReadScale(int siteId, out double scale)
    {
        scale = 0;
        if (!ReadRegisters(siteId, nameof(ReadScale), WeightRegister, 2, out var values))
            return false;
        Scales[siteId] = scale = (values[0] << 16 | values[1]) * WeightUnit;
        return true;
    }

    public bool Clear(int siteId)
    {
        if (!WriteRegister(siteId, nameof(Clear), ZeroRegister, 1))
            return false;
        Scales[siteId] = 0;
        return true;
    }

    /// <summary>The reads of the current test run.</summary>
    public Interlocked<int> TestCount { get; } = new();
    /// <summary>The reads after which a test run ends itself (0 = until switched off).</summary>
    public int TestReset { get; set; } = 100;

    bool _enableTest;
    Task _testRun = Task.CompletedTask;
    /// <summary>Switching on starts a test run that reads every station in turn.</summary>
    public override bool EnableTest
    {
        get => _enableTest;
        set
        {
            _enableTest = value;
            if (value && _testRun.IsCompleted)
            {
                TestCount.Exchange(0);
                _testRun = Task.Run(TestRun);
            }
        }
    }

    void TestRun()
    {
        while (_enableTest)
            foreach (var siteId in GetSiteIds())
            {
                if (!_enableTest || TestReset > 0 && TestCount.Value >= TestReset)
                {
                    _enableTest = false;
                    break;
                }
                ReadScale(siteId, out _);
                TestCount.Value++;
                Thread.Sleep(10);
            }
    }
}
