namespace Leader.Services
{
    /// <summary>
    /// The data registers of one station: Size words read as one block from D(3000 + site × Size).
    /// </summary>
    public unsafe struct PLCStation
    {
        public const int Size = 50;

        fixed int data[Size];

        public int this[int offset]
        {
            get => data[offset];
            set => data[offset] = value;
        }

        public static int GetD_Index(int site, int offset) => 3000 + site * Size + offset;

        // The register map is not in the code: offset 0 is taken as the station's PLCStates step, the others are named by offset.
        public static string GetDescription(int offset) => offset == 0 ? "狀態" : $"D+{offset:00}";

        /// <summary>
        /// Station names after the PLCStates stages: station n reports the steps n×100 + x, station 0
        /// the order (送單) and stations 11 to 19 the pickup ports.
        /// </summary>
        public static readonly string[] StationName =
        [
            "送單", "取杯", "加冰", "加粉料1-3", "移杯", "移杯", "充填", "移杯", "移杯", "封膜", "噴印機",
            "取餐口1", "取餐口2", "取餐口3", "取餐口4", "取餐口5", "取餐口6", "取餐口7", "取餐口8", "取餐口9",
        ];
    }
}
