// Stand-in for the coffee machine SDK's enumerations (namespace EversysApi.Defines): only the values
// that the test page and EversysApiService name, plus the result codes and process states the stand-in
// machine answers with.
namespace EversysApi.Defines;

/// <summary>Answer of every machine call.</summary>
public enum Result_t
{
    OK = 0,
    /// <summary>No COM port chosen (0): the machine cannot be reached.</summary>
    NoConnection = 1,
    InvalidParameter = 2,
    /// <summary>The side (or the machine) is running another process.</summary>
    Busy = 3,
    /// <summary>Nothing ran that could be stopped.</summary>
    NotRunning = 4,
    /// <summary>The display is in standby; wake it up first.</summary>
    Standby = 5,
}

public enum ProcSide_t { Left = 0, Right = 1 }

public enum StopProcess_t { All = 0, Left = 1, Right = 2 }

/// <summary>Home hides the custom screens, Standby refuses processes until WakeUp.</summary>
public enum DisplayAction_t { Home = 0, Standby = 1, WakeUp = 2 }

public enum BeanHopper_t { Left_00 = 0, Right_01 = 1, NOT_USED_255 = 255 }

/// <summary>What a side is doing, as GetStatus reports it.</summary>
public enum Process_t { Idle, Product, Rinse, MilkOutletRinse, ScreenRinse, SteamFlush, EtcCalibration, Cleaning }

public enum ProductType_t { WATER_08 = 8 }
public enum ProductProcess_t { ProductOnly_02 = 2 }
public enum AmericanoSequence_t { NOT_USED = 0 }
public enum MilkSort_t { NOT_USED = 0 }
public enum MilkTemp_t { NOT_USED = 0 }
public enum ProductSequence_t { NOT_USED = 0 }
public enum MilkSequence_t { NOT_USED = 0 }
public enum FoamSequence_t { No_foam_function = 0 }
public enum MilkOutput_t { LeftSide = 0 }
public enum EverfoamMode_t { PROGRESSIVE_02 = 2 }
