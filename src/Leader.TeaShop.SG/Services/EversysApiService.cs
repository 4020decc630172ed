/*
 * Forwards each query or command to the vendor SDK's machine object for one coffee machine. The
 * COM port is read from configuration under "Eversys:" plus this instance's key on every call, and
 * Machine rebuilds the SDK object whenever that port differs from the cached one. Queries reduce
 * the SDK result to a bool, with the data in their out value, while commands pass the SDK's
 * Result_t through unchanged.
 */
using EversysApi;
using EversysApi.DataObject;
using EversysApi.Defines;
using Microsoft.Extensions.Configuration;
using SqliteAppSettings;

namespace Leader.Services;

/// <summary>
/// One coffee machine, reached through the vendor SDK on the COM port kept in the "Eversys" settings.
/// The registered service keeps its port under "ComPort", MainService's machines 1 and 2 under
/// "ComPort1" and "ComPort2". Queries answer true and fill their out value when the machine answers
/// OK; commands give the machine's result code.
/// </summary>
public class EversysApiService
{
    /// <summary>
    /// Used both as the configuration prefix and as the ConfigDb section, so a key of "ComPort1" is
    /// read from "Eversys:ComPort1".
    /// </summary>
    public const string Section = "Eversys";

    /// <summary>
    /// The getter reads the port from here, not from anything the setter wrote.
    /// </summary>
    readonly IConfiguration _config;
    readonly string _comPortKey;
    ApiMachine _machine;

    public EversysApiService(IConfiguration config, string comPortKey = "ComPort")
    {
        _config = config;
        // Choosing the key per instance lets several machines share one configuration without
        // sharing a port.
        _comPortKey = comPortKey;
    }

    /// <summary>The machine's COM port number; 0 = none chosen, every call fails.</summary>
    public int ComPort
    {
        // Missing or non-numeric text gives 0: "3" reads as 3, while "COM3" fails to parse and
        // reads as 0.
        get => int.TryParse(_config[$"{Section}:{_comPortKey}"], out var port) ? port : 0;
        // Writes to the settings database under the same section and key; the getter sees the
        // value only through IConfiguration.
        set => ConfigDb.Instance.UpdateRow(Section, _comPortKey, value.ToString());
    }

    /// <summary>Settings key of the image path chosen for an index.</summary>
    public static string ImageKey(int index) => $"Image{index}";

    /// <summary>The SDK's machine object, opened again when the port changes.</summary>
    ApiMachine Machine
    {
        get
        {
            int port = ComPort;
            // On first use _machine is null, so _machine?.ComPort is null, which differs from any
            // int and forces creation. A later change of the setting, for example from 3 to 4,
            // replaces the object on the next call.
            if (_machine?.ComPort != port)
                _machine = new ApiMachine(port);
            return _machine;
        }
    }

    /// <summary>
    /// The out value holds whatever the SDK set, so callers should use it only when the method
    /// returns true.
    /// </summary>
    public bool GetVersion(out ApiVersion result) => Machine.GetVersion(out result) == Result_t.OK;
    public bool GetStatus(out ApiStatus result) => Machine.GetStatus(out result) == Result_t.OK;
    public Result_t DoProduct(ProcSide_t side, ApiProductParameter product) => Machine.DoProduct(side, product);
    public Result_t DoRinse(ProcSide_t side) => Machine.DoRinse(side);
    public Result_t DoStop(StopProcess_t process) => Machine.DoStop(process);
    public Result_t StartCleaning() => Machine.StartCleaning();
    public bool GetRequests(out ApiRequests result) => Machine.GetRequests(out result) == Result_t.OK;
    public Result_t DoMilkOutletRinse(ProcSide_t side, ApiMilkOutletRinse rinse) => Machine.DoMilkOutletRinse(side, rinse);
    public Result_t DoScreenRinse(ProcSide_t side, ApiScreenRinse rinse) => Machine.DoScreenRinse(side, rinse);
    public bool GetInfoMessages(out ApiInfoMessages result) => Machine.GetInfoMessages(out result) == Result_t.OK;
    public Result_t DoDisplayAction(DisplayAction_t action) => Machine.DoDisplayAction(action);
    public bool GetProductDump(out ApiProductDump result) => Machine.GetProductDump(out result) == Result_t.OK;
    public bool GetSensorValues(out ApiSensorValues result) => Machine.GetSensorValues(out result) == Result_t.OK;
    public Result_t DoEtcCalibration(ProcSide_t side, BeanHopper_t beanHopper) => Machine.DoEtcCalibration(side, beanHopper);
    public Result_t DoProductOfDisplay(ProcSide_t side, int productId) => Machine.DoProductOfDisplay(side, productId);
    /// <summary>
    /// The out parameter comes first here but last in the SDK call, so the arguments are reordered
    /// when passed on.
    /// </summary>
    public bool GetProductParameters(out ApiProductParameter result, ProcSide_t side, int productId) =>
        Machine.GetProductParameters(side, productId, out result) == Result_t.OK;
    public bool GetMachineCounters(out ApiMachineCounters result) => Machine.GetMachineCounters(out result) == Result_t.OK;
    public Result_t ShowBlockedScreen(string pictureName) => Machine.ShowBlockedScreen(pictureName);
    public Result_t HideBlockedScreen() => Machine.HideBlockedScreen();
    public bool GetBlockedScreenState(out ApiBlockedScreenState result) => Machine.GetBlockedScreenState(out result) == Result_t.OK;
    public Result_t ShowCustomFullScreen(ProcSide_t side, ApiCustomScreen screen) => Machine.ShowCustomFullScreen(side, screen);
    public Result_t ShowCustomScreen(ProcSide_t side, ApiCustomScreen screen) => Machine.ShowCustomScreen(side, screen);
    public Result_t HideCustomScreen(ProcSide_t side) => Machine.HideCustomScreen(side);
    public bool GetCustomScreenState2(out ApiCustomScreenState2 result) => Machine.GetCustomScreenState2(out result) == Result_t.OK;
    public Result_t DoSelectorProduct(ProcSide_t side) => Machine.DoSelectorProduct(side);
    /// <summary>
    /// This overload sends product parameters with the selector request; the one above sends only
    /// the side.
    /// </summary>
    public Result_t DoSelectorProduct(ProcSide_t side, ApiDoSelectorProduct product) => Machine.DoSelectorProduct(side, product);
    public bool GetSelectorProduct(out ApiSelectorProduct result, ProcSide_t side) => Machine.GetSelectorProduct(side, out result) == Result_t.OK;
    public bool GetSerialNumbers(out ApiSerialNumbers result) => Machine.GetSerialNumbers(out result) == Result_t.OK;
    /// <summary>
    /// On OK, result holds the date and time the machine sends back after setting it.
    /// </summary>
    public bool SetDateTime(ApiDateTime dateTime, out ApiDateTime result) => Machine.SetDateTime(dateTime, out result) == Result_t.OK;
    public bool GetDateTime(out ApiDateTime result) => Machine.GetDateTime(out result) == Result_t.OK;
    public bool GetRinseDump(out ApiRinseDump result) => Machine.GetRinseDump(out result) == Result_t.OK;
    public Result_t DoSteamFlush(ProcSide_t side) => Machine.DoSteamFlush(side);
}
