/*
 * Defines recipe rows, keyed by item id and recipe id with an optional weight, and stage rows that
 * give fill time and weight per recipe id and stage number.
 */
namespace Leader.Entity
{
    public class Recipe
    {
        public int ItemId { get; set; }
        public int Id { get; set; }

        public decimal? Weight { get; set; }
    }
    public class RecipeStages
    {
        /// <summary>
        /// Recipe.Id
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// 0, 1, 2, 3, 4 ...
        /// </summary>
        public int Stage { get; set; }
        public long FillTime { get; set; }
        public decimal? FillWeight { get; set; }
    }

    /// <summary>
    /// The Fill and Powder subclasses add no members. Only their TableName differs, so one shape is
    /// bound to two separate tables.
    /// </summary>
    [TableName("Recipes_Fill")]
    public class Recipe_Fill : Recipe
    {

    }

    [TableName("Recipes_Powder")]
    public class Recipe_Powder : Recipe
    {

    }
    [TableName("RecipePort_Fill")]
    public class RecipePort_Fill : RecipePort
    {
    }

    [TableName("RecipePort_Powder")]
    public class RecipePort_Powder : RecipePort
    {
    }

    [TableName("RecipeStages_Fill")]
    public class RecipeStages_Fill : RecipeStages
    {
    }

    [TableName("RecipeStages_Powder")]
    public class RecipeStages_Powder : RecipeStages
    {
    }
}
