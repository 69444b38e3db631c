/*
 * Stores one product with its number, description, base unit, category name and SortSequnce; as a
 * string, SortSequnce orders "10" before "9".
 */
using SQLite;

namespace Albelio.Solrimex.Mobile.Models
{
    public class Product
    {
        [PrimaryKey]
        public string InternalKey { get; set; }
        public string Key { get; set; }
        public string No { get; set; }
        public string Description { get; set; }
        public string Base_Unit_of_Measure { get; set; }
        public string ItemCategoryName { get; set; }
        public string SortSequnce { get; set; }
    }
}
