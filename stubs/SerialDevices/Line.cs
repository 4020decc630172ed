// Stand-in for the serial devices the program drives: D800 weighing scales and a TA11622
// hot-water unit, answering Modbus RTU frames (03 read holding registers, 06 write single
// register) at the far end of a serial line. Register maps as ModBus_RTUService and
// TA11622Service use them.
using System.IO.Ports;

namespace SerialDevices;

/// <summary>A scale: the load on it, less the load when it was last zeroed.</summary>
public class Scale
{
    public double Load;
    public double Zero;
    /// <summary>Net weight in tenths of a gram.</summary>
    public int Net => (int)Math.Round((Load - Zero) * 10);
}

/// <summary>A hot-water unit: its station id and its input and output bits.</summary>
public class HotWaterUnit
{
    public int SiteId;
    public ushort Inputs;
    public ushort Outputs;
}

/// <summary>The devices on one line and the answers they give.</summary>
public class Line
{
    public Dictionary<int, Scale> Scales { get; } = [];
    public HotWaterUnit HotWater { get; } = new();

    /// <summary>
    /// Answers frames on the port until cancelled. A frame ends at a pause of more than 20 ms
    /// (Modbus RTU frames end at a silence); frames with a bad CRC or for no device get no answer.
    /// </summary>
    public void Run(SerialPort port, CancellationToken ct)
    {
        port.ReadTimeout = 20;
        var frame = new List<byte>();
        var buffer = new byte[256];
        while (!ct.IsCancellationRequested)
        {
            try
            {
                frame.AddRange(buffer.AsSpan(0, port.Read(buffer, 0, buffer.Length)));
            }
            catch (TimeoutException)
            {
                if (frame.Count == 0)
                    continue;
                var answer = Answer([.. frame]);
                frame.Clear();
                if (answer != null)
                    port.Write(answer, 0, answer.Length);
            }
        }
    }

    /// <summary>The answer to a request, or null when none is due.</summary>
    public byte[] Answer(byte[] frame)
    {
        if (frame.Length != 8 || Crc16(frame.AsSpan(0, 6)) != (frame[6] | frame[7] << 8))
            return null;
        int siteId = frame[0], function = frame[1], address = frame[2] << 8 | frame[3], value = frame[4] << 8 | frame[5];
        lock (this)
        {
            ushort[] registers;
            if (Scales.TryGetValue(siteId, out var scale))
            {
                // 0x0000-0x0001 net weight, 0x0010 zero (reads 0)
                registers = new ushort[0x11];
                registers[0] = (ushort)(scale.Net >> 16);
                registers[1] = (ushort)scale.Net;
            }
            else if (HotWater.SiteId == siteId)
                registers = [(ushort)HotWater.SiteId, HotWater.Inputs, HotWater.Outputs]; // 0x0000 id, 0x0001 inputs, 0x0002 outputs
            else
                return null;
            if (function == 0x03)
            {
                if (value < 1 || address + value > registers.Length)
                    return Exception(siteId, function, 2);
                var answer = new List<byte> { (byte)siteId, 0x03, (byte)(value * 2) };
                for (int i = address; i < address + value; i++)
                    answer.AddRange([(byte)(registers[i] >> 8), (byte)registers[i]]);
                return AddCrc([.. answer]);
            }
            if (function == 0x06)
            {
                if (scale != null && address == 0x0010 && value == 1)
                    scale.Zero = scale.Load;
                else if (scale == null && address == 0x0000 && value is >= 1 and <= 247)
                    HotWater.SiteId = value;
                else
                    return Exception(siteId, function, 2);
                return frame;
            }
            return Exception(siteId, function, 1);
        }
    }

    static byte[] Exception(int siteId, int function, byte code)
        => AddCrc([(byte)siteId, (byte)(function | 0x80), code]);

    static byte[] AddCrc(byte[] data)
    {
        var crc = Crc16(data);
        return [.. data, (byte)crc, (byte)(crc >> 8)];
    }

    /// <summary>CRC16 of Modbus (polynomial 0xA001, start 0xFFFF), sent low byte first.</summary>
    public static ushort Crc16(ReadOnlySpan<byte> data)
    {
        ushort crc = 0xFFFF;
        foreach (var b in data)
        {
            crc ^= b;
            for (int i = 0; i < 8; i++)
                crc = (crc & 1) != 0 ? (ushort)(crc >> 1 ^ 0xA001) : (ushort)(crc >> 1);
        }
        return crc;
    }
}
