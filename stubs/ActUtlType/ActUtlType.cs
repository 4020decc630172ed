// Stands in for the PLC maker's communication library (the ActUtlType COM object) and the PLC
// behind it: an in-memory PLC per logical station number whose bit devices (M, X, Y, S) and data
// registers (D) keep what is written and answer reads from it. Calls return 0 on success, else an
// error code, as the library does.
using System.Runtime.CompilerServices;

namespace ActUtlTypeLib
{
    public class ActUtlType
    {
        public const int NotOpened = 0x0101, StationRefused = 0x0102, DeviceError = 0x0103, SizeError = 0x0104;

        // The station numbers the PLC accepts: ACTUTLTYPE_STATIONS (e.g. "1,2"), else station 1 only.
        public static int[] Stations { get; set; } = (Environment.GetEnvironmentVariable("ACTUTLTYPE_STATIONS") ?? "1")
            .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Select(int.Parse).ToArray();

        /// <summary>One PLC per logical station number; each device letter holds 65536 words or bits.</summary>
        static readonly Dictionary<int, Dictionary<char, int[]>> plcs = [];

        Dictionary<char, int[]>? plc;

        public int ActLogicalStationNumber { get; set; }

        public int Open()
        {
            if (!Stations.Contains(ActLogicalStationNumber))
                return StationRefused;
            lock (plcs)
            {
                if (!plcs.TryGetValue(ActLogicalStationNumber, out plc))
                    plcs[ActLogicalStationNumber] = plc = "MXYSD".ToDictionary(c => c, c => new int[65536]);
            }
            return 0;
        }

        public int Close()
        {
            plc = null;
            return 0;
        }

        public int SetDevice(string szDevice, int lData)
            => Access(szDevice, 1, (memory, begin, bit) => memory[begin] = bit ? (lData != 0 ? 1 : 0) : lData & 0xFFFF);

        public int GetDevice(string szDevice, out int lplData)
        {
            var value = 0;
            var r = Access(szDevice, 1, (memory, begin, bit) => value = memory[begin]);
            lplData = value;
            return r;
        }

        /// <summary>
        /// Reads lSize words into lplData and the elements after it. A bit device is read as words
        /// of 16 bits, the first device in bit 0.
        /// </summary>
        public int ReadDeviceBlock(string szDevice, int lSize, out int lplData)
        {
            lplData = 0;
            var words = new int[Math.Max(lSize, 0)];
            var r = Access(szDevice, bitCount(szDevice, lSize), (memory, begin, bit) =>
            {
                for (var i = 0; i < words.Length; i++)
                    words[i] = bit ? Enumerable.Range(0, 16).Sum(b => memory[begin + i * 16 + b] << b) : memory[begin + i];
            });
            for (var i = 0; r == 0 && i < words.Length; i++)
                Unsafe.Add(ref lplData, i) = words[i];
            return r;
        }

        /// <summary>Writes lSize words from lplData and the elements after it, bit devices 16 bits a word.</summary>
        public int WriteDeviceBlock(string szDevice, int lSize, ref int lplData)
        {
            var words = new int[Math.Max(lSize, 0)];
            for (var i = 0; i < words.Length; i++)
                words[i] = Unsafe.Add(ref lplData, i);
            return Access(szDevice, bitCount(szDevice, lSize), (memory, begin, bit) =>
            {
                for (var i = 0; i < words.Length; i++)
                    if (bit)
                        for (var b = 0; b < 16; b++)
                            memory[begin + i * 16 + b] = (words[i] >> b) & 1;
                    else
                        memory[begin + i] = words[i] & 0xFFFF;
            });
        }

        static int bitCount(string device, int words) => device.StartsWith('D') || device.StartsWith('d') ? words : words * 16;

        /// <summary>Parses a device such as "M160" or "D3000" and runs the action on its memory under the PLC's lock.</summary>
        int Access(string device, int count, Action<int[], int, bool> action)
        {
            var memory = plc;
            if (memory == null)
                return NotOpened;
            if (string.IsNullOrEmpty(device) || !memory.TryGetValue(char.ToUpperInvariant(device[0]), out var words)
                || !int.TryParse(device.AsSpan(1), out var begin) || begin < 0)
                return DeviceError;
            if (count <= 0 || begin + count > words.Length)
                return SizeError;
            lock (memory)
                action(words, begin, words != memory['D']);
            return 0;
        }
    }
}
