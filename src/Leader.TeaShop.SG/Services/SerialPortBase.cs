using System.Collections.Concurrent;
using System.ComponentModel;
using System.Text;
using Leader;
using Microsoft.Extensions.Configuration;

namespace System.IO.Ports;

/// <summary>
/// One serial line to one kind of device. The port settings are kept per device type: the
/// section of each setting is the name of the derived type (ModBus_RTUService, TA11622Service).
/// Both devices speak Modbus RTU (function 03 read holding registers, 06 write single register,
/// CRC16), so the framing lives here and each service keeps its own register map.
/// </summary>
public abstract class SerialPortBase
{
    public static string[] ComPorts => SerialPort.GetPortNames();
    public static int[] BaudRates { get; } = [1200, 2400, 4800, 9600, 19200, 38400, 57600, 115200];

    protected readonly IConfiguration _config;
    readonly object _lock = new();
    SerialPort _port;
    readonly ConcurrentDictionary<(int, string), string> _msgs = new();

    /// <summary>How long a station may take to answer (ms).</summary>
    const int ReadTimeout = 1000;

    protected SerialPortBase(IConfiguration config)
    {
        _config = config;
    }

    /// <summary>Any port name (COM3, /dev/ttyUSB0, /tmp/ttyA); empty when none is chosen.</summary>
    [AppSetting, DefaultValue("")]
    public string ComPortName { get => _config.GetValue<string>(); set => _config.SetValue(value); }
    /// <summary>The number of a "COMn" name, else 0.</summary>
    public int ComPort => ComPortName is string name && name.StartsWith("COM", StringComparison.OrdinalIgnoreCase) && int.TryParse(name[3..], out var n) ? n : 0;
    [AppSetting, DefaultValue(9600)]
    public int BaudRate { get => _config.GetValue<int>(); set => _config.SetValue(value); }
    [AppSetting, DefaultValue(Parity.None)]
    public Parity Parity { get => _config.GetValue<Parity>(); set => _config.SetValue(value); }
    [AppSetting, DefaultValue(8)]
    public int DataBits { get => _config.GetValue<int>(); set => _config.SetValue(value); }
    [AppSetting, DefaultValue(StopBits.One)]
    public StopBits StopBits { get => _config.GetValue<StopBits>(); set => _config.SetValue(value); }
    [AppSetting, DefaultValue(1)]
    public int SiteId1 { get => _config.GetValue<int>(); set => _config.SetValue(value); }
    [AppSetting, DefaultValue(2)]
    public int SiteId2 { get => _config.GetValue<int>(); set => _config.SetValue(value); }

    /// <summary>Starts a test run where the device has one; the hot-water unit has none.</summary>
    public virtual bool EnableTest { get; set; }

    /// <summary>The chosen stations (0 = unused), each with the number of its SiteId setting.</summary>
    public IEnumerable<(int siteId, int index)> GetSiteIdsWithIndex()
    {
        if (SiteId1 != 0) yield return (SiteId1, 1);
        if (SiteId2 != 0 && SiteId2 != SiteId1) yield return (SiteId2, 2);
    }
    public IEnumerable<int> GetSiteIds() => GetSiteIdsWithIndex().Select(s => s.siteId);

    /// <summary>The last exchange of that operation with that station, or its error.</summary>
    public string GetMsg(int siteId, string operation) => _msgs.GetValueOrDefault((siteId, operation));

    /// <summary>Reads count holding registers from address (function 03).</summary>
    protected bool ReadRegisters(int siteId, string operation, ushort address, ushort count, out ushort[] values)
    {
        values = null;
        if (!Exchange(siteId, operation, [(byte)siteId, 0x03, (byte)(address >> 8), (byte)address, (byte)(count >> 8), (byte)count], out var reply))
            return false;
        if (reply[2] != count * 2)
            return Fail(siteId, operation, "Wrong length");
        values = new ushort[count];
        for (int i = 0; i < count; i++)
            values[i] = (ushort)(reply[3 + i * 2] << 8 | reply[4 + i * 2]);
        return true;
    }

    /// <summary>Writes one holding register (function 06); the station echoes the request.</summary>
    protected bool WriteRegister(int siteId, string operation, ushort address, ushort value)
        => Exchange(siteId, operation, [(byte)siteId, 0x06, (byte)(address >> 8), (byte)address, (byte)(value >> 8), (byte)value], out _);

    bool Fail(int siteId, string operation, string error)
    {
        _msgs.AddOrUpdate((siteId, operation), error, (_, msg) => msg + "\n" + error);
        return false;
    }

    /// <summary>
    /// Sends one request (CRC appended) and reads the reply of its station. The text of the
    /// exchange, or its error, is kept for GetMsg.
    /// </summary>
    bool Exchange(int siteId, string operation, byte[] request, out byte[] reply)
    {
        reply = null;
        var msg = new StringBuilder();
        try
        {
            lock (_lock)
            {
                var port = Open();
                var frame = AddCrc(request);
                msg.Append("TX: ").Append(Convert.ToHexString(frame));
                port.DiscardInBuffer();
                port.Write(frame, 0, frame.Length);
                try
                {
                    reply = ReadReply(port, request[1]);
                }
                catch (TimeoutException)
                {
                    throw new TimeoutException($"Station {siteId} does not answer");
                }
                msg.Append("\nRX: ").Append(Convert.ToHexString(reply));
            }
            if (Crc16(reply.AsSpan(0, reply.Length - 2)) != (reply[^2] | reply[^1] << 8))
                throw new InvalidDataException("CRC error");
            if (reply[0] != request[0])
                throw new InvalidDataException("Wrong station");
            if (reply[1] == (request[1] | 0x80))
                throw new InvalidDataException($"Exception {reply[2]:X2}");
            if (reply[1] == 0x06 && !reply.AsSpan(0, 6).SequenceEqual(request))
                throw new InvalidDataException("Wrong echo");
            return true;
        }
        catch (Exception ex)
        {
            if (ex is not TimeoutException and not InvalidDataException)
                Close();
            msg.Append(msg.Length > 0 ? "\n" : "").Append(ex.Message);
            reply = null;
            return false;
        }
        finally
        {
            _msgs[(siteId, operation)] = msg.ToString();
        }
    }

    /// <summary>Reads a reply by its function: exception 5 bytes, 03 by its byte count, 06 8 bytes.</summary>
    static byte[] ReadReply(SerialPort port, byte function)
    {
        var reply = new List<byte>();
        void Read(int count)
        {
            var buffer = new byte[count];
            for (int n = 0; n < count;)
                n += port.Read(buffer, n, count - n);
            reply.AddRange(buffer);
        }
        Read(3);
        if ((reply[1] & 0x80) != 0)
            Read(2);
        else if (function == 0x03)
            Read(reply[2] + 2);
        else
            Read(5);
        return [.. reply];
    }

    /// <summary>Opens the port anew when none is open or a setting changed since.</summary>
    SerialPort Open()
    {
        var name = ComPortName;
        if (string.IsNullOrEmpty(name))
            throw new InvalidOperationException("No port chosen");
        if (_port is { IsOpen: true } p && p.PortName == name && p.BaudRate == BaudRate && p.Parity == Parity && p.DataBits == DataBits && p.StopBits == StopBits)
            return p;
        Close();
        _port = new SerialPort(name, BaudRate, Parity, DataBits, StopBits) { ReadTimeout = ReadTimeout, WriteTimeout = ReadTimeout };
        _port.Open();
        return _port;
    }

    void Close()
    {
        try { _port?.Dispose(); }
        catch { }
        _port = null;
    }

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
