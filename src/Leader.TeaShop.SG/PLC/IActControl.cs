namespace Leader.PLC
{
    /// <summary>
    /// An open connection to the PLC through one logical station number.
    /// </summary>
    public interface IActControl
    {
        int ActLogicalStationNumber { get; }
        ErrorCode SetDevice(string device, int value);
        void Close();
    }
}
