using System.Diagnostics;
using ActUtlTypeLib;
using Microsoft.Extensions.Logging;

namespace Leader.PLC
{
    /// <summary>
    /// Connection to the PLC through the maker's communication library (ActUtlType).
    /// </summary>
    public class ActControl : IActControl
    {
        readonly ActUtlType _act = new();

        public int ActLogicalStationNumber => _act.ActLogicalStationNumber;

        public static bool Open(out IActControl act, int station, ILogger logger)
        {
            var control = new ActControl();
            control._act.ActLogicalStationNumber = station;
            var r = control._act.Open();
            act = r == 0 ? control : null!;
            if (r != 0)
                logger.LogWarning("PLC open of station {station} failed: 0x{code:X}", station, r);
            return r == 0;
        }

        public ErrorCode SetDevice(string device, int value) => (ErrorCode)_act.SetDevice(device, value);

        public void Close() => _act.Close();

        /// <summary>
        /// Writes value to the device, or the M_Value's own Value when no value is given, and keeps
        /// the written value in the M_Value.
        /// </summary>
        public static ErrorCode SetDevice(IActControl act, M_Value m_Value, int? value)
        {
            var v = value ?? m_Value.Value ?? 0;
            var r = act.SetDevice(m_Value.Name, v);
            if (r == ErrorCode.Success)
                m_Value.Value = v;
            return r;
        }

        public static ErrorCode WriteDeviceBlock(IActControl act, string device, int[] data)
            => (ErrorCode)((ActControl)act)._act.WriteDeviceBlock(device, data.Length, ref data[0]);

        public static ErrorCode ReadDeviceBlock(IActControl act, string device, int[] data, out TimeSpan readTime)
        {
            var sw = Stopwatch.StartNew();
            var r = (ErrorCode)((ActControl)act)._act.ReadDeviceBlock(device, data.Length, out data[0]);
            readTime = sw.Elapsed;
            return r;
        }

        public static ErrorCode ReadM(IActControl act, int begin, int length, Dictionary<int, M_Value> values, out TimeSpan readTime, bool wordRead)
            => ReadBits(act, "M", begin, length, values, out readTime, wordRead);
        public static ErrorCode ReadX(IActControl act, int begin, int length, Dictionary<int, M_Value> values, out TimeSpan readTime, bool wordRead)
            => ReadBits(act, "X", begin, length, values, out readTime, wordRead);
        public static ErrorCode ReadY(IActControl act, int begin, int length, Dictionary<int, M_Value> values, out TimeSpan readTime, bool wordRead)
            => ReadBits(act, "Y", begin, length, values, out readTime, wordRead);
        public static ErrorCode ReadS(IActControl act, int begin, int length, Dictionary<int, M_Value> values, out TimeSpan readTime, bool wordRead)
            => ReadBits(act, "S", begin, length, values, out readTime, wordRead);

        /// <summary>
        /// Reads length bits from begin into values, keyed by device number ("M160" under 160). A word
        /// read fetches them as 16-bit words in one block, the first bit in bit 0; otherwise each bit
        /// is read on its own. Device numbers are decimal for every device type.
        /// </summary>
        static ErrorCode ReadBits(IActControl act, string type, int begin, int length, Dictionary<int, M_Value> values, out TimeSpan readTime, bool wordRead)
        {
            var sw = Stopwatch.StartNew();
            var lib = ((ActControl)act)._act;
            var bits = new int[length];
            var r = 0;
            if (wordRead)
            {
                var words = new int[(length + 15) / 16];
                r = lib.ReadDeviceBlock($"{type}{begin}", words.Length, out words[0]);
                for (var i = 0; r == 0 && i < length; i++)
                    bits[i] = (words[i / 16] >> (i % 16)) & 1;
            }
            else
                for (var i = 0; r == 0 && i < length; i++)
                    r = lib.GetDevice($"{type}{begin + i}", out bits[i]);
            readTime = sw.Elapsed;
            if (r != 0)
                return (ErrorCode)r;
            for (var i = 0; i < length; i++)
                if (values.TryGetValue(begin + i, out var m))
                    m.Value = bits[i];
                else
                    values[begin + i] = new M_Value($"{type}{begin + i}", bits[i]);
            return ErrorCode.Success;
        }
    }
}
