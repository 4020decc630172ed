namespace Leader.PLC
{
    /// <summary>
    /// One bit device of the PLC as last read: Name such as "M160", Value 0 or 1, null while unread.
    /// </summary>
    public class M_Value(string name, int? value = null)
    {
        public string Name { get; } = name;
        public int? Value { get; set; } = value;
    }
}
