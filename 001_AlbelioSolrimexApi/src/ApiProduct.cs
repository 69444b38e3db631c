/*
 * Holds a product as public fields: number, description, base unit, category name and sort
 * sequence text.
 */
namespace Albelio.Solrimex.Api
{
    public class ApiProduct
    {
        public string Key;
        public string No;
        public string Description;
        public string Base_Unit_of_Measure;
        public string ItemCategoryName;
        public string SortSequnce;
    }
}
