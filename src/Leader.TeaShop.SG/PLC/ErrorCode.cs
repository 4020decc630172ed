namespace Leader.PLC
{
    /// <summary>
    /// Result of a PLC call. Any other code the communication library returns is kept as its number.
    /// </summary>
    public enum ErrorCode : int
    {
        Success = 0,
        Error = -1,
    }
}
