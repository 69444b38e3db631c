/*
 * Holds a key, a service order number, a type and a caption as plain string properties.
 */
namespace Albelio.Solrimex.Api
{
    public class ApiExtraFieldsLogbook
    {
        public string Key { get; set; }
        public string Service_Order_No { get; set; }
        public string Type { get; set; }
        public string Caption { get; set; }
    }
}
