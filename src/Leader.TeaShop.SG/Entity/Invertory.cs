/*
 * Maps a row of the Invertory table: a recipe id, a name, a decimal value and two decimal warning
 * levels.
 */
using System.Text.Json;

namespace Leader.Entity
{
    [TableName("Invertory")]
    public class Invertory
    {
        public int RecipeId { get; set; }
        public string Name { get; set; }
        public decimal Value { get; set; }
        public decimal Warning1 { get; set; }
        public decimal Warning2 { get; set; }
    }
}
