/*
 * Holds a key, a code and a lowercase-named text value for one category.
 */
namespace Albelio.Solrimex.Api
{
    public class ApiInspectionCategory
    {
        public string Key { get; set; }
        public string Code { get; set; }
        public string textvalue { get; set; }
    }

}
