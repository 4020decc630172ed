// Stand-in for the coffee machine SDK's answer objects (namespace EversysApi.DataObject): what the
// queries fill, copied from the stand-in machine's state at the time of the call.
using EversysApi.Defines;

namespace EversysApi.DataObject;

public class ApiVersion
{
    public string Api { get; set; }
    public ApiProductParameter.Version_t ProductParameter { get; set; }
}

public class ApiSerialNumbers
{
    public string Machine { get; set; }
    public int ComPort { get; set; }
}

public class ApiSideStatus
{
    public Process_t Process { get; set; }
    /// <summary>The product being made, when Process is Product.</summary>
    public ProductType_t ProductType { get; set; }
    public int RemainingSeconds { get; set; }
}

public class ApiStatus
{
    public bool Standby { get; set; }
    public ApiSideStatus Left { get; set; }
    public ApiSideStatus Right { get; set; }
}

/// <summary>What the machine asks of the staff.</summary>
public class ApiRequests
{
    /// <summary>A product was made on that side since its last rinse.</summary>
    public bool RinseLeft { get; set; }
    public bool RinseRight { get; set; }
    /// <summary>ApiMachine.CleaningAfterProducts products were made since the last cleaning.</summary>
    public bool Cleaning { get; set; }
}

public class ApiInfoMessages
{
    public List<string> Messages { get; set; } = new();
}

public class ApiSensorValues
{
    public double CoffeeBoilerTemp { get; set; }
    public double SteamBoilerPressure { get; set; }
}

public class ApiMachineCounters
{
    public int Products { get; set; }
    public int ProductsLeft { get; set; }
    public int ProductsRight { get; set; }
    /// <summary>Millilitres of water given by products.</summary>
    public int WaterQnty { get; set; }
    public int Rinses { get; set; }
    public int SteamFlushes { get; set; }
    public int Cleanings { get; set; }
}

public class ApiProductDumpEntry
{
    public ProcSide_t Side { get; set; }
    public ApiDateTime Start { get; set; }
    public ProductType_t ProductType { get; set; }
    public int WaterQnty { get; set; }
    public int HotWaterQnty { get; set; }
    public int MilkQnty { get; set; }
    /// <summary>Set when DoStop ended the product before its time.</summary>
    public bool Stopped { get; set; }
}

public class ApiProductDump
{
    public List<ApiProductDumpEntry> Products { get; set; } = new();
}

public class ApiRinseDumpEntry
{
    public ProcSide_t Side { get; set; }
    public ApiDateTime Start { get; set; }
    public Process_t Process { get; set; }
}

public class ApiRinseDump
{
    public List<ApiRinseDumpEntry> Rinses { get; set; } = new();
}

/// <summary>Shown by the page through ToString.</summary>
public class ApiBlockedScreenState
{
    public bool Shown { get; set; }
    public string PictureName { get; set; }

    public override string ToString() => Shown ? $"Shown {PictureName}" : "Hidden";
}

public class ApiCustomScreenState
{
    public bool Shown { get; set; }
    public bool FullScreen { get; set; }
    public string BackGroundImage { get; set; }
    public List<string> QrCodes { get; set; } = new();
}

/// <summary>The custom screens of both sides.</summary>
public class ApiCustomScreenState2
{
    public ApiCustomScreenState Left { get; set; }
    public ApiCustomScreenState Right { get; set; }
}

public class ApiSelectorProduct
{
    public bool Active { get; set; }
    /// <summary>0: the selector is open with no product chosen.</summary>
    public int ProductId { get; set; }
}
