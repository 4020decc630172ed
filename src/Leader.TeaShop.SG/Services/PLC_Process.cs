/*
 * Keeps a single PLC connection and polls it from a background loop that the constructor starts.
 * Each pass copies bit ranges into the M, X, Y and S dictionaries, word blocks into the data_D
 * arrays, and twenty station blocks into Stations. The loop first waits 1.5 seconds. After that it
 * polls every 10 ms while reads succeed, waits 500 ms after a failed read, and closes the
 * connection and rechecks once a second while disabled. Reads and writes both get their connection
 * from PLC_Open, and a failure closes it so that the next call reconnects.
 */
using System.ComponentModel;
using System.IO.Ports;
using System.Runtime.CompilerServices;
using Leader.Robotic.Common;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Leader.Services
{
    public class PLC_Process
    {
        public const string ConfigSection = "PLC";
        MainService main;
        IConfiguration<PLC_Process> _config;
        ILogger<PLC_Process> _logger;

        /// <summary>
        /// Config and logger are resolved before AutoRun starts, because the loop reads Enabled
        /// through _config.
        /// </summary>
        public PLC_Process(MainService mainService)
        {
            main = mainService;
            _config = main.GetService<IConfiguration<PLC_Process>>();
            _logger = main.GetService<ILogger<PLC_Process>>();
            _ = Task.Run(AutoRun);
        }

        /// <summary>
        /// Public so other code can enter it. While it reports busy, each block read in a poll is
        /// skipped and the previous values stay in place.
        /// </summary>
        public BusyState Busy { get; } = new BusyState();

        /// <summary>
        /// Holds the open connection, or null. The same object is the lock that PLC_Open and
        /// PLC_Close serialize on.
        /// </summary>
        Interlocked<Leader.PLC.IActControl> _act = new();

        /// <summary>
        /// If this value changes, the next PLC_Open closes the current connection and opens one for
        /// the new station number.
        /// </summary>
        [AppSetting(SectionName = ConfigSection), DefaultValue(1)]
        public int ActLogicalStationNumber { get => _config.GetValue<int>(); set => _config.SetValue(value); }
        /// <summary>
        /// When false, PLC_Open closes any connection and returns false, and AutoRun stops reading.
        /// </summary>
        [AppSetting(SectionName = ConfigSection), DefaultValue(true)]
        public bool Enabled { get => _config.GetValue<bool>(); set => _config.SetValue(value); }
        public bool IsActive => _act.IsNotNull;
        /// <summary>
        /// Swaps null into _act before closing the old connection and swallows any error from
        /// Close. It is also called inside PLC_Open's lock; Monitor locks are reentrant, so the
        /// nested lock does not block.
        /// </summary>
        void PLC_Close()
        {
            lock (_act)
                try { _act.Exchange(null)?.Close(); }
                catch { }
        }
        /// <summary>
        /// Keeps the current connection only when Enabled is true and its station number matches. A
        /// null act fails the comparison too, so a missing connection passes through PLC_Close
        /// harmlessly. A new connection is opened only when enabled and none is held, and it is
        /// stored only if Open succeeds. Example: when the station changes from 1 to 2, the old act
        /// is closed and Open is tried for station 2.
        /// </summary>
        bool PLC_Open(out Leader.PLC.IActControl act)
        {
            lock (_act)
            {
                act = _act.Value;
                if (!Enabled || act?.ActLogicalStationNumber != ActLogicalStationNumber)
                {
                    PLC_Close();
                    act = null;
                    if (!Enabled)
                        return false;
                }
                if (act == null && Leader.PLC.ActControl.Open(out act, ActLogicalStationNumber, _logger))
                    _act.Value = act;

                return act != null;
            }
        }

        /// <summary>
        /// Holds the latest read duration for each block. Word blocks are keyed by their D device
        /// name and bit ranges by the ReadPLC_ method name. A word block skipped as busy records
        /// zero.
        /// </summary>
        public Dictionary<string, TimeSpan> BlockReadTimes = [];

        /// <summary>
        /// ReadM, ReadX, ReadY and ReadS fill these dictionaries during each poll.
        /// </summary>
        public Dictionary<int, Leader.PLC.M_Value> M_Values { get; } = [];
        public Dictionary<int, Leader.PLC.M_Value> X_Values { get; } = [];
        public Dictionary<int, Leader.PLC.M_Value> Y_Values { get; } = [];
        public Dictionary<int, Leader.PLC.M_Value> S_Values { get; } = [];

        /// <summary>
        /// Returns Success only when cb does. Any other result, or an exception (which is logged),
        /// closes the connection and returns Error, so the next call reconnects. If no connection
        /// can be opened, cb is never run and Error is returned.
        /// </summary>
        public Leader.PLC.ErrorCode Exec(Func<Leader.PLC.IActControl, Leader.PLC.ErrorCode> cb)
        {
            if (PLC_Open(out var act))
            {
                try
                {
                    var r = cb(act);
                    if (r == Leader.PLC.ErrorCode.Success)
                        return r;
                }
                catch (Exception ex) { _logger.LogError(ex, ex.Message); }
                PLC_Close();
            }
            return Leader.PLC.ErrorCode.Error;
        }
        public Leader.PLC.ErrorCode SetDevice(Leader.PLC.M_Value m_Value, int? value = null)
        => Exec(act => Leader.PLC.ActControl.SetDevice(act, m_Value, value));
        public Leader.PLC.ErrorCode SetDevice(string device, int value)
            => Exec(act => act.SetDevice(device, value));
        /// <summary>
        /// Builds the device name by concatenation, so SetM(120, 1) writes to "M120".
        /// </summary>
        public Leader.PLC.ErrorCode SetDevice(string prefix, int index, int value)
            => SetDevice($"{prefix}{index}", value);
        public Leader.PLC.ErrorCode SetM(int index, int value)
            => SetDevice("M", index, value);
        public Leader.PLC.ErrorCode SetX(int index, int value)
            => SetDevice("X", index, value);
        public Leader.PLC.ErrorCode SetY(int index, int value)
            => SetDevice("Y", index, value);
        public Leader.PLC.ErrorCode SetD(int index, int value)
            => SetDevice($"D{index}", value);
        /// <summary>
        /// Splits the value into low and high 16-bit words written to D{index} and D{index+1}. For
        /// example 70000 gives [4464, 1]. A negative value gives its two's-complement halves, so -1
        /// gives [65535, -1].
        /// </summary>
        public Leader.PLC.ErrorCode SetD32(int index, int value)
            => Exec(act => Leader.PLC.ActControl.WriteDeviceBlock(act, $"D{index}", [value & 0xFFFF, value >> 16]));

        /// <summary>
        /// Total milliseconds of block reads in the latest poll. It is set in ReadPLC's finally
        /// block, so a failed poll still reports the time spent before the failure.
        /// </summary>
        public long ReadTime { get; private set; }

        async Task AutoRun()
        {
            await Task.Delay(1500);
            var nextTime = 1;
            while (true)
            {
                if (Enabled)
                {
                    // A failed read, including a failed open, delays the next attempt by 500 ms.
                    if (ReadPLC() != Leader.PLC.ErrorCode.Success)
                        nextTime = 500;
                }
                else
                {
                    PLC_Close();
                    nextTime = 1000;
                }
                await Task.Delay(nextTime);
                // The gap is reset to 10 ms after every wait, so one failure slows only the next
                // attempt.
                nextTime = 10;
            }
        }

        /// <summary>
        /// Public word buffers that ReadPLC hands to ReadDeviceBlock, starting at D100, D240, D320,
        /// D1000 and D1050 in that order. The same arrays are reused on every poll.
        /// </summary>
        public int[] data_D0100 = new int[18], data_D0240 = new int[20], data_D0320 = new int[38], data_D1000 = new int[50], data_D1050 = new int[50];
        /// <summary>
        /// A scratch buffer of PLCStation.Size ints, shared by every station read before its
        /// contents are copied into Stations.
        /// </summary>
        int[] data_D3xxx = new int[PLCStation.Size];

        /// <summary>
        /// Station i is read from D(3000 + i × PLCStation.Size). Each entry is replaced by a struct
        /// copy, so a read skipped as busy keeps the entry's earlier values.
        /// </summary>
        public PLCStation[] Stations = new PLCStation[20];


        /// <summary>
        /// Reads the blocks in a fixed order. The &amp;&amp; chain stops at the first failure,
        /// leaving r with that block's error, and later blocks keep their old data. Only a full
        /// pass returns without closing; any failure or exception falls through to PLC_Close.
        /// Returns Error when disabled or when no connection can be opened.
        /// </summary>
        public Leader.PLC.ErrorCode ReadPLC()
        {
            var r = Leader.PLC.ErrorCode.Error;
            if (Enabled && PLC_Open(out var act))
            {
                var totalTime = TimeSpan.Zero;
                try
                {
                    var ok = ReadPLC_M1(act, out r, ref totalTime)
                        && ReadPLC_M2(act, out r, ref totalTime)
                        && ReadPLC_M3(act, out r, ref totalTime)
                        && ReadPLC_X(act, out r, ref totalTime)
                        && ReadPLC_Y(act, out r, ref totalTime)
                        && ReadPLC_S(act, out r, ref totalTime)
                        && ReadPLC_D(act, out r, ref totalTime, 100, data_D0100)
                        && ReadPLC_D(act, out r, ref totalTime, 240, data_D0240)
                        && ReadPLC_D(act, out r, ref totalTime, 320, data_D0320)
                        && ReadPLC_D(act, out r, ref totalTime, 1000, data_D1000)
                        && ReadPLC_D(act, out r, ref totalTime, 1050, data_D1050);

                    // Stations are read one at a time, with a 1 ms sleep after each success,
                    // stopping at the first station that fails.
                    for (var i = 0; ok && i < Stations.Length; i++)
                    {
                        ok = ReadPLC_Stations(act, out r, ref totalTime, i);
                        if (ok)
                            Thread.Sleep(1);
                    }

                    if (ok)
                        return r;
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, ex.Message);
                    r = Leader.PLC.ErrorCode.Error;
                }
                finally
                {
                    ReadTime = (long)totalTime.TotalMilliseconds;
                }
                PLC_Close();
            }
            return r;
        }

        /// <summary>
        /// Example: station index 2 starts at D(3000 + 2 × PLCStation.Size). The block goes into
        /// the shared scratch buffer and is then reinterpreted through a pointer cast. That cast
        /// copies sizeof(PLCStation) bytes, so this size must not exceed PLCStation.Size ints.
        /// </summary>
        unsafe bool ReadPLC_Stations(Leader.PLC.IActControl act, out Leader.PLC.ErrorCode err, ref TimeSpan totalReadTime, int stationIndex)
        {
            var device = $"D{3000 + stationIndex * PLCStation.Size}";
            // When busy, the station counts as read successfully, with zero time, and Stations
            // keeps its previous entry.
            using (Busy.Enter(out var busy))
                if (busy)
                {
                    err = Leader.PLC.ErrorCode.Success;
                    BlockReadTimes[device] = TimeSpan.Zero;
                }
                else
                {
                    err = Leader.PLC.ActControl.ReadDeviceBlock(act, device, data_D3xxx, out var readTime);
                    if (err != Leader.PLC.ErrorCode.Success)
                        return false;
                    totalReadTime += readTime;
                    BlockReadTimes[device] = readTime;

                    fixed (int* ptr = data_D3xxx)
                        Stations[stationIndex] = *(PLCStation*)ptr;
                }

            return err == Leader.PLC.ErrorCode.Success;
        }
        /// <summary>
        /// Uses the same busy-skip rule as the station reads. On success, data is filled in place
        /// and the time is recorded under the device name, for example "D1000".
        /// </summary>
        bool ReadPLC_D(Leader.PLC.IActControl act, out Leader.PLC.ErrorCode err, ref TimeSpan totalReadTime, int begin, int[] data)
        {
            var device = $"D{begin}";
            using (Busy.Enter(out var busy))
                if (busy)
                {
                    err = Leader.PLC.ErrorCode.Success;
                    BlockReadTimes[device] = TimeSpan.Zero;
                }
                else
                {
                    err = Leader.PLC.ActControl.ReadDeviceBlock(act, device, data, out var readTime);
                    if (err != Leader.PLC.ErrorCode.Success)
                        return false;
                    totalReadTime += readTime;
                    BlockReadTimes[device] = readTime;
                }
            return err == Leader.PLC.ErrorCode.Success;
        }

        /// <summary>
        /// M is read as three separate ranges, starting at 64, 944 and 1864, each with its own
        /// timing entry.
        /// </summary>
        bool ReadPLC_M1(Leader.PLC.IActControl act, out Leader.PLC.ErrorCode err, ref TimeSpan totalReadTime)
        {
            return ReadPLC_Reg(act, out err, ref totalReadTime, "M", 64, 832);
        }
        bool ReadPLC_M2(Leader.PLC.IActControl act, out Leader.PLC.ErrorCode err, ref TimeSpan totalReadTime)
        {
            return ReadPLC_Reg(act, out err, ref totalReadTime, "M", 944, 112);
        }
        bool ReadPLC_M3(Leader.PLC.IActControl act, out Leader.PLC.ErrorCode err, ref TimeSpan totalReadTime)
        {
            return ReadPLC_Reg(act, out err, ref totalReadTime, "M", 1864, 48);
        }

        bool ReadPLC_X(Leader.PLC.IActControl act, out Leader.PLC.ErrorCode err, ref TimeSpan totalReadTime)
        {
            return ReadPLC_Reg(act, out err, ref totalReadTime, "X", 0, 128);
        }
        bool ReadPLC_Y(Leader.PLC.IActControl act, out Leader.PLC.ErrorCode err, ref TimeSpan totalReadTime)
        {
            return ReadPLC_Reg(act, out err, ref totalReadTime, "Y", 0, 128);
        }
        bool ReadPLC_S(Leader.PLC.IActControl act, out Leader.PLC.ErrorCode err, ref TimeSpan totalReadTime)
        {
            return ReadPLC_Reg(act, out err, ref totalReadTime, "S", 615, 16);
        }

        /// <summary>
        /// The caller's name is the key in BlockReadTimes, so M1, M2 and M3 each get their own timing
        /// entry.
        /// </summary>
        bool ReadPLC_Reg(Leader.PLC.IActControl act, out Leader.PLC.ErrorCode err, ref TimeSpan totalReadTime, string type, int begin, int length, [CallerMemberName] string caller = null!)
        {
            err = Leader.PLC.ErrorCode.Success;
            // A busy skip returns true and leaves the dictionaries and BlockReadTimes unchanged.
            using (Busy.Enter(out var busy))
                if (busy)
                    return true;
                else
                {
                    var time = TimeSpan.Zero;
                    // A type other than M, X, Y or S reads nothing and still returns true.
                    if (type == "M")
                        err = Leader.PLC.ActControl.ReadM(act, begin, length, M_Values, out time, wordRead: true);
                    else if (type == "X")
                        err = Leader.PLC.ActControl.ReadX(act, begin, length, X_Values, out time, true);
                    else if (type == "Y")
                        err = Leader.PLC.ActControl.ReadY(act, begin, length, Y_Values, out time, true);
                    else if (type == "S")
                        err = Leader.PLC.ActControl.ReadS(act, begin, length, S_Values, out time, true);
                    else return true;
                    // On failure the previous timing entry is kept, and false is returned with err
                    // holding the failing code.
                    if (err == Leader.PLC.ErrorCode.Success)
                    {
                        BlockReadTimes[caller] = time;
                        totalReadTime += time;
                        return true;
                    }
                }
            return false;
        }

    }
}
