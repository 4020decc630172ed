using System.Globalization;

namespace Leader.Entity
{
    /// <summary>
    /// The database table of an entity.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class TableNameAttribute(string name) : Attribute
    {
        public string Name { get; } = name;
    }

    /// <summary>
    /// A date and time that SQLite stores as text.
    /// </summary>
    public readonly struct SqliteDateTime(DateTime value)
    {
        public const string Format = "yyyy-MM-dd HH:mm:ss";
        public DateTime Value { get; } = value;

        public static implicit operator SqliteDateTime(DateTime value) => new(value);
        public static implicit operator DateTime(SqliteDateTime value) => value.Value;

        public static SqliteDateTime Parse(string text) => new(DateTime.ParseExact(text, Format, CultureInfo.InvariantCulture));

        public override string ToString() => Value.ToString(Format, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Base of the recipe-port entities: one port of a filling or powder station.
    /// </summary>
    public class RecipePort
    {
        public int Id { get; set; }
    }
}
