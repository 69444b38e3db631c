/*
 * Holds one option entry with a kind, type, code, text value and an integer Order.
 */
namespace Albelio.Solrimex.Api
{
    public class ApiOption
    {
        public string Key { get; set; }
        public string Kind { get; set; }
        public string Type { get; set; }
        public string Code { get; set; }
        public string textvalue { get; set; }
        public int Order { get; set; }
    }
}
