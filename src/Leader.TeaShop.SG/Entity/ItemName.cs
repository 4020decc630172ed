/*
 * Holds one product's name, subtitle and description for a single LCID, as read from the ItemName
 * table, and copies those texts into a shared language table so the order pages can look them up
 * by item id and LCID.
 */
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;

namespace Leader.Entity
{
    [TableName("ItemName")]
    public class ItemName
    {
        /// <summary>
        /// 商品ID
        /// </summary>
        public int ItemId { get; set; }

        /// <summary>
        /// 語系
        /// </summary>
        public int LCID { get; set; }

        /// <summary>
        /// 商品名稱
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 商品副標
        /// </summary>
        public string SubTitle { get; set; }

        /// <summary>
        /// 商品描述
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Writes three keys under /TeaShop/Orders, each ending in the item id, so item 7 with LCID
        /// 1033 sets ItemName.7, SubTitle.7 and Description.7 for 1033.
        /// </summary>
        public void ApplyLocalization(ViewLangExtensions.Languages languages)
        {
            languages.SetText("/TeaShop/Orders", $"ItemName.{ItemId}", LCID, Name);
            languages.SetText("/TeaShop/Orders", $"SubTitle.{ItemId}", LCID, SubTitle);
            languages.SetText("/TeaShop/Orders", $"Description.{ItemId}", LCID, Description);
        }
    }
}
