using System.Collections.Concurrent;
using System.IO.Ports;
using Microsoft.Extensions.Configuration;
using Leader.Services;

namespace Taiyinuo;

/// <summary>
/// The TA11622 hot-water unit on its serial line. Its frames are Modbus RTU, the plainest choice.
/// </summary>
public class TA11622Service : SerialPortBase
{
    // The unit's register map as this service uses it (its own choice; the stand-in in
    // stubs/SerialDevices keeps the same): its station id (writing it changes the id), then its
    // input bits and its output bits.
    public const ushort SiteIdRegister = 0x0000;
    public const ushort IORegister = 0x0001;

    public TA11622Service(MainService main) : base(main.GetService<IConfiguration<TA11622Service>>()) { }

    public struct IOState
    {
        public ushort Inputs;
        public ushort Outputs;
        public override string ToString() => $"In {Convert.ToString(Inputs, 2).PadLeft(16, '0')} Out {Convert.ToString(Outputs, 2).PadLeft(16, '0')}";
    }

    /// <summary>The id each station answered with, or was given.</summary>
    public ConcurrentDictionary<int, int> SiteIdValue { get; } = new();
    /// <summary>The last IO state read per station.</summary>
    public ConcurrentDictionary<int, IOState> IOStateValue { get; } = new();

    public bool GetSiteId(int siteId, out int value)
    {
        value = 0;
        if (!ReadRegisters(siteId, nameof(GetSiteId), SiteIdRegister, 1, out var values))
            return false;
        SiteIdValue[siteId] = value = values[0];
        return true;
    }

    /// <summary>Gives the unit at siteId the id newId; it answers under newId afterwards.</summary>
    public bool SetSiteId(int siteId, int newId)
    {
        if (!WriteRegister(siteId, nameof(SetSiteId), SiteIdRegister, (ushort)newId))
            return false;
        SiteIdValue[siteId] = newId;
        return true;
    }

    public bool GetIOState(int siteId, ref IOState state)
    {
        if (!ReadRegisters(siteId, nameof(GetIOState), IORegister, 2, out var values))
            return false;
        state.Inputs = values[0];
        state.Outputs = values[1];
        IOStateValue[siteId] = state;
        return true;
    }
}
