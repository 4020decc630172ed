// Stand-in for the coffee machine SDK's machine object and for the machine behind its serial line,
// which cannot be had. An ApiMachine is opened on a COM port number; all ApiMachine objects of one port
// talk to the same machine, whose state (process per side, counters, screens, selectors, clock, dumps)
// lives here, so each answer follows from the calls before it. Port 0 means no port chosen: every call
// answers NoConnection.
using EversysApi.DataObject;
using EversysApi.Defines;

namespace EversysApi;

public class ApiMachine
{
    /// <summary>Water flow of every process, in ml per second.</summary>
    public const int FlowPerSecond = 10;
    public const int RinseQnty = 100;
    public const int SteamFlushSeconds = 3;
    public const int EtcCalibrationSeconds = 20;
    public const int CleaningSeconds = 600;
    public const int CleaningAfterProducts = 100;

    static readonly Dictionary<int, Machine> machines = new();

    readonly Machine m;

    public int ComPort { get; }

    public ApiMachine(int comPort)
    {
        ComPort = comPort;
        if (comPort <= 0) return;
        lock (machines)
        {
            if (!machines.TryGetValue(comPort, out m))
                machines[comPort] = m = new Machine(comPort);
        }
    }

    public Result_t GetVersion(out ApiVersion result)
    {
        result = m == null ? null : new ApiVersion { Api = "1.6.15", ProductParameter = ApiProductParameter.Version_t.V1_6_15 };
        return Answer();
    }

    public Result_t GetSerialNumbers(out ApiSerialNumbers result)
    {
        result = m == null ? null : new ApiSerialNumbers { Machine = m.SerialNumber, ComPort = ComPort };
        return Answer();
    }

    public Result_t GetStatus(out ApiStatus result)
    {
        result = null;
        if (m == null) return Result_t.NoConnection;
        lock (m)
            result = new ApiStatus { Standby = m.Standby, Left = m.Sides[0].Status(), Right = m.Sides[1].Status() };
        return Result_t.OK;
    }

    public Result_t DoProduct(ProcSide_t side, ApiProductParameter product)
    {
        if (m == null) return Result_t.NoConnection;
        if (product == null || product.Version != ApiProductParameter.Version_t.V1_6_15 || !Enum.IsDefined(product.ProductType))
            return Result_t.InvalidParameter;
        lock (m)
        {
            int qnty = product.WaterQnty + product.HotWaterQnty + product.MilkQnty;
            var r = m.Start(side, Process_t.Product, qnty / FlowPerSecond);
            if (r != Result_t.OK) return r;
            var s = m.Sides[(int)side];
            s.ProductType = product.ProductType;
            s.RinseRequested = true;
            s.Entry = new ApiProductDumpEntry
            {
                Side = side, Start = new ApiDateTime(m.Now), ProductType = product.ProductType,
                WaterQnty = product.WaterQnty, HotWaterQnty = product.HotWaterQnty, MilkQnty = product.MilkQnty
            };
            m.ProductDump.Add(s.Entry);
            m.Counters.Products++;
            if (side == ProcSide_t.Left) m.Counters.ProductsLeft++; else m.Counters.ProductsRight++;
            m.Counters.WaterQnty += product.WaterQnty + product.HotWaterQnty;
            m.ProductsSinceCleaning++;
            return r;
        }
    }

    public Result_t DoProductOfDisplay(ProcSide_t side, int productId)
    {
        if (m == null) return Result_t.NoConnection;
        return Machine.DisplayProducts.TryGetValue(productId, out var product) ? DoProduct(side, product) : Result_t.InvalidParameter;
    }

    public Result_t GetProductParameters(ProcSide_t side, int productId, out ApiProductParameter result)
    {
        result = null;
        if (m == null) return Result_t.NoConnection;
        if (!Enum.IsDefined(side) || !Machine.DisplayProducts.TryGetValue(productId, out result))
            return Result_t.InvalidParameter;
        return Result_t.OK;
    }

    public Result_t DoStop(StopProcess_t process)
    {
        if (m == null) return Result_t.NoConnection;
        if (!Enum.IsDefined(process)) return Result_t.InvalidParameter;
        lock (m)
        {
            bool stopped = false;
            for (int i = 0; i < 2; i++)
            {
                if (process != StopProcess_t.All && (int)process != i + 1) continue;
                stopped |= m.Sides[i].Stop();
            }
            return stopped ? Result_t.OK : Result_t.NotRunning;
        }
    }

    public Result_t DoRinse(ProcSide_t side) => Rinse(side, Process_t.Rinse, RinseQnty / FlowPerSecond);

    public Result_t DoMilkOutletRinse(ProcSide_t side, ApiMilkOutletRinse rinse) =>
        rinse == null && m != null ? Result_t.InvalidParameter : Rinse(side, Process_t.MilkOutletRinse, (rinse?.WaterQnty ?? 0) / FlowPerSecond);

    public Result_t DoScreenRinse(ProcSide_t side, ApiScreenRinse rinse) =>
        rinse == null && m != null ? Result_t.InvalidParameter : Rinse(side, Process_t.ScreenRinse, (rinse?.WaterQnty ?? 0) / FlowPerSecond);

    public Result_t DoSteamFlush(ProcSide_t side) => Rinse(side, Process_t.SteamFlush, SteamFlushSeconds);

    Result_t Rinse(ProcSide_t side, Process_t process, int seconds)
    {
        if (m == null) return Result_t.NoConnection;
        lock (m)
        {
            var r = m.Start(side, process, seconds);
            if (r != Result_t.OK) return r;
            m.RinseDump.Add(new ApiRinseDumpEntry { Side = side, Start = new ApiDateTime(m.Now), Process = process });
            if (process == Process_t.Rinse)
            {
                m.Sides[(int)side].RinseRequested = false;
                m.Counters.Rinses++;
            }
            if (process == Process_t.SteamFlush) m.Counters.SteamFlushes++;
            return r;
        }
    }

    /// <summary>Cleans both sides at once; both must be idle.</summary>
    public Result_t StartCleaning()
    {
        if (m == null) return Result_t.NoConnection;
        lock (m)
        {
            if (m.Standby) return Result_t.Standby;
            if (m.Sides.Any(s => s.Running)) return Result_t.Busy;
            foreach (var side in new[] { ProcSide_t.Left, ProcSide_t.Right })
            {
                m.Start(side, Process_t.Cleaning, CleaningSeconds);
                m.Sides[(int)side].RinseRequested = false;
                m.RinseDump.Add(new ApiRinseDumpEntry { Side = side, Start = new ApiDateTime(m.Now), Process = Process_t.Cleaning });
            }
            m.Counters.Cleanings++;
            m.ProductsSinceCleaning = 0;
            return Result_t.OK;
        }
    }

    public Result_t DoEtcCalibration(ProcSide_t side, BeanHopper_t beanHopper)
    {
        if (m == null) return Result_t.NoConnection;
        if (beanHopper == BeanHopper_t.NOT_USED_255 || !Enum.IsDefined(beanHopper)) return Result_t.InvalidParameter;
        lock (m)
            return m.Start(side, Process_t.EtcCalibration, EtcCalibrationSeconds);
    }

    public Result_t GetRequests(out ApiRequests result)
    {
        result = null;
        if (m == null) return Result_t.NoConnection;
        lock (m)
            result = m.Requests();
        return Result_t.OK;
    }

    public Result_t GetInfoMessages(out ApiInfoMessages result)
    {
        result = null;
        if (m == null) return Result_t.NoConnection;
        lock (m)
        {
            result = new ApiInfoMessages();
            if (m.Standby) result.Messages.Add("Display in standby");
            if (m.BlockedScreen != null) result.Messages.Add($"Blocked screen {m.BlockedScreen}");
            var q = m.Requests();
            if (q.RinseLeft) result.Messages.Add("Rinse the left side");
            if (q.RinseRight) result.Messages.Add("Rinse the right side");
            if (q.Cleaning) result.Messages.Add("Cleaning required");
        }
        return Result_t.OK;
    }

    /// <summary>Home hides the custom screens, Standby refuses processes until WakeUp.</summary>
    public Result_t DoDisplayAction(DisplayAction_t action)
    {
        if (m == null) return Result_t.NoConnection;
        lock (m)
        {
            switch (action)
            {
                case DisplayAction_t.Home:
                    m.CustomScreens[0] = new ApiCustomScreenState();
                    m.CustomScreens[1] = new ApiCustomScreenState();
                    break;
                case DisplayAction_t.Standby: m.Standby = true; break;
                case DisplayAction_t.WakeUp: m.Standby = false; break;
                default: return Result_t.InvalidParameter;
            }
        }
        return Result_t.OK;
    }

    public Result_t GetProductDump(out ApiProductDump result)
    {
        result = null;
        if (m == null) return Result_t.NoConnection;
        lock (m)
            result = new ApiProductDump { Products = m.ProductDump.ToList() };
        return Result_t.OK;
    }

    public Result_t GetRinseDump(out ApiRinseDump result)
    {
        result = null;
        if (m == null) return Result_t.NoConnection;
        lock (m)
            result = new ApiRinseDump { Rinses = m.RinseDump.ToList() };
        return Result_t.OK;
    }

    /// <summary>The boiler cools in standby; a steam flush drops the steam pressure while it runs.</summary>
    public Result_t GetSensorValues(out ApiSensorValues result)
    {
        result = null;
        if (m == null) return Result_t.NoConnection;
        lock (m)
            result = new ApiSensorValues
            {
                CoffeeBoilerTemp = m.Standby ? 60 : 93,
                SteamBoilerPressure = m.Standby ? 0 : m.Sides.Any(s => s.Running && s.Process == Process_t.SteamFlush) ? 0.8 : 1.2
            };
        return Result_t.OK;
    }

    public Result_t GetMachineCounters(out ApiMachineCounters result)
    {
        result = null;
        if (m == null) return Result_t.NoConnection;
        lock (m)
        {
            var c = m.Counters;
            result = new ApiMachineCounters
            {
                Products = c.Products, ProductsLeft = c.ProductsLeft, ProductsRight = c.ProductsRight, WaterQnty = c.WaterQnty,
                Rinses = c.Rinses, SteamFlushes = c.SteamFlushes, Cleanings = c.Cleanings
            };
        }
        return Result_t.OK;
    }

    /// <summary>The display shows jpg pictures only.</summary>
    public Result_t ShowBlockedScreen(string pictureName)
    {
        if (m == null) return Result_t.NoConnection;
        if (string.IsNullOrWhiteSpace(pictureName) || !pictureName.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase))
            return Result_t.InvalidParameter;
        lock (m)
            m.BlockedScreen = pictureName;
        return Result_t.OK;
    }

    public Result_t HideBlockedScreen()
    {
        if (m == null) return Result_t.NoConnection;
        lock (m)
            m.BlockedScreen = null;
        return Result_t.OK;
    }

    public Result_t GetBlockedScreenState(out ApiBlockedScreenState result)
    {
        result = null;
        if (m == null) return Result_t.NoConnection;
        lock (m)
            result = new ApiBlockedScreenState { Shown = m.BlockedScreen != null, PictureName = m.BlockedScreen };
        return Result_t.OK;
    }

    public Result_t ShowCustomScreen(ProcSide_t side, ApiCustomScreen screen) => ShowCustom(side, screen, false);
    public Result_t ShowCustomFullScreen(ProcSide_t side, ApiCustomScreen screen) => ShowCustom(side, screen, true);

    Result_t ShowCustom(ProcSide_t side, ApiCustomScreen screen, bool fullScreen)
    {
        if (m == null) return Result_t.NoConnection;
        if (!Enum.IsDefined(side) || screen == null || (screen.BackGroundImage == null && screen.QrCodes.Count == 0))
            return Result_t.InvalidParameter;
        lock (m)
            m.CustomScreens[(int)side] = new ApiCustomScreenState
            {
                Shown = true, FullScreen = fullScreen, BackGroundImage = screen.BackGroundImage,
                QrCodes = screen.QrCodes.Select(q => q.content).ToList()
            };
        return Result_t.OK;
    }

    public Result_t HideCustomScreen(ProcSide_t side)
    {
        if (m == null) return Result_t.NoConnection;
        if (!Enum.IsDefined(side)) return Result_t.InvalidParameter;
        lock (m)
            m.CustomScreens[(int)side] = new ApiCustomScreenState();
        return Result_t.OK;
    }

    public Result_t GetCustomScreenState2(out ApiCustomScreenState2 result)
    {
        result = null;
        if (m == null) return Result_t.NoConnection;
        lock (m)
            result = new ApiCustomScreenState2 { Left = m.CustomScreens[0], Right = m.CustomScreens[1] };
        return Result_t.OK;
    }

    /// <summary>Opens the side's selector with no product chosen.</summary>
    public Result_t DoSelectorProduct(ProcSide_t side) => Select(side, 0);

    /// <summary>Opens the side's selector with one of the display's products chosen.</summary>
    public Result_t DoSelectorProduct(ProcSide_t side, ApiDoSelectorProduct product)
    {
        if (m != null && (product == null || !Machine.DisplayProducts.ContainsKey(product.ProductId)))
            return Result_t.InvalidParameter;
        return Select(side, product?.ProductId ?? 0);
    }

    Result_t Select(ProcSide_t side, int productId)
    {
        if (m == null) return Result_t.NoConnection;
        if (!Enum.IsDefined(side)) return Result_t.InvalidParameter;
        lock (m)
            m.Selectors[(int)side] = new ApiSelectorProduct { Active = true, ProductId = productId };
        return Result_t.OK;
    }

    public Result_t GetSelectorProduct(ProcSide_t side, out ApiSelectorProduct result)
    {
        result = null;
        if (m == null) return Result_t.NoConnection;
        if (!Enum.IsDefined(side)) return Result_t.InvalidParameter;
        lock (m)
            result = m.Selectors[(int)side];
        return Result_t.OK;
    }

    /// <summary>Sets the machine's clock; result is the clock read back.</summary>
    public Result_t SetDateTime(ApiDateTime dateTime, out ApiDateTime result)
    {
        result = null;
        if (m == null) return Result_t.NoConnection;
        if (dateTime == null || !dateTime.TryGetDateTime(out var t)) return Result_t.InvalidParameter;
        lock (m)
        {
            m.ClockOffset = t - DateTime.Now;
            result = new ApiDateTime(m.Now);
        }
        return Result_t.OK;
    }

    public Result_t GetDateTime(out ApiDateTime result)
    {
        result = null;
        if (m == null) return Result_t.NoConnection;
        lock (m)
            result = new ApiDateTime(m.Now);
        return Result_t.OK;
    }

    Result_t Answer() => m == null ? Result_t.NoConnection : Result_t.OK;

    /// <summary>The machine on one COM port.</summary>
    class Machine
    {
        /// <summary>The products on the display's buttons, by product id: a new machine's configuration.</summary>
        public static readonly Dictionary<int, ApiProductParameter> DisplayProducts = new()
        {
            [1] = new ApiProductParameter { WaterQnty = 100 },
            [2] = new ApiProductParameter { WaterQnty = 0, HotWaterQnty = 200 },
        };

        public readonly string SerialNumber;
        public readonly Side[] Sides = { new(), new() };
        public readonly ApiCustomScreenState[] CustomScreens = { new(), new() };
        public readonly ApiSelectorProduct[] Selectors = { new(), new() };
        public readonly ApiMachineCounters Counters = new();
        public readonly List<ApiProductDumpEntry> ProductDump = new();
        public readonly List<ApiRinseDumpEntry> RinseDump = new();
        public bool Standby;
        public string BlockedScreen;
        public TimeSpan ClockOffset;
        public int ProductsSinceCleaning;

        public Machine(int comPort) => SerialNumber = $"EVS-{comPort:D4}";

        public DateTime Now => DateTime.Now + ClockOffset;

        public Result_t Start(ProcSide_t side, Process_t process, int seconds)
        {
            if (!Enum.IsDefined(side)) return Result_t.InvalidParameter;
            if (Standby) return Result_t.Standby;
            var s = Sides[(int)side];
            if (s.Running) return Result_t.Busy;
            s.Process = process;
            s.ProductType = default;
            s.Entry = null;
            s.EndUtc = DateTime.UtcNow.AddSeconds(Math.Max(1, seconds));
            return Result_t.OK;
        }

        public ApiRequests Requests() => new()
        {
            RinseLeft = Sides[0].RinseRequested,
            RinseRight = Sides[1].RinseRequested,
            Cleaning = ProductsSinceCleaning >= CleaningAfterProducts
        };
    }

    class Side
    {
        public Process_t Process;
        public ProductType_t ProductType;
        public ApiProductDumpEntry Entry;
        public DateTime EndUtc;
        public bool RinseRequested;

        /// <summary>A process ends by itself when its time is up.</summary>
        public bool Running => Process != Process_t.Idle && DateTime.UtcNow < EndUtc;

        public ApiSideStatus Status() => Running
            ? new() { Process = Process, ProductType = ProductType, RemainingSeconds = (int)Math.Ceiling((EndUtc - DateTime.UtcNow).TotalSeconds) }
            : new() { Process = Process_t.Idle };

        /// <summary>Ends a running process now; a product is marked as stopped in the dump.</summary>
        public bool Stop()
        {
            if (!Running) return false;
            if (Entry != null) Entry.Stopped = true;
            EndUtc = DateTime.UtcNow;
            return true;
        }
    }
}
