/*
 * Describes a product row of the Items table: its price, tax, timing, mixing settings and sold-out
 * flags. It also carries child lists of localized names and recipes, which Newtonsoft.Json leaves
 * out when serializing.
 */
using Newtonsoft.Json;

namespace Leader.Entity
{
    [TableName("Items")]
    public class Items
    {
        public int Id { get; set; }
        public int ShowIndex { get; set; }
        public string Name { get; set; }
        public int State { get; set; }
        public decimal Price { get; set; }
        public decimal? Tax { get; set; }
        /// <summary>
        /// TaxRate wraps the nullable Tax. Reading gives 0 when Tax is null. Writing clamps the
        /// value to 0..100, so setting 150 stores Tax = 100 and setting -5 stores 0.
        /// </summary>
        [JsonIgnore]
        public decimal TaxRate
        {
            get => Tax ?? 0m;
            set => Tax = Math.Clamp(value, 0m, 100m);
        }
        public decimal? Discount { get; set; }
        public string PictureFile { get; set; }

        public SqliteDateTime? ProductTime { get; set; }
        public SqliteDateTime? UpdateTime { get; set; }
        public SqliteDateTime? FinishTime { get; set; }
        public int Shake { get; set; }
        public int SpecialShake { get; set; }
        public int FillMode { get; set; }
        public decimal Ice { get; set; }

        public decimal TotalWeight { get; set; }

        /// <summary>
        /// These two flags are public fields rather than properties. IsSoldOut is true when either
        /// one is set.
        /// </summary>
        public bool IsSoldOut_Manual;
        public bool IsSoldOut_PLC;
        public bool IsSoldOut => IsSoldOut_Manual || IsSoldOut_PLC;


        [JsonIgnore]
        public List<ItemName> ItemName = [];

        [JsonIgnore]
        public List<Recipe_Fill> Recipe_Fill { get; set; } = [];
        [JsonIgnore]
        public List<Recipe_Powder> Recipe_Powder { get; set; } = [];

        /// <summary>
        /// Each instance builds its own map of display text for four ItemStatus values; Deleted is
        /// shown as "Delete".
        /// </summary>
        [JsonIgnore]
        public Dictionary<ItemStatus, string> ItemState = new()
        {
            {ItemStatus.Active,"Active" },
            {ItemStatus.Disabled,"Disabled" },
            {ItemStatus.Hidden,"Hidden" },
            {ItemStatus.Deleted,"Delete" },
        };
    }

}
