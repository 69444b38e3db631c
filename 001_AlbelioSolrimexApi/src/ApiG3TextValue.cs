/*
 * Holds one indexed text for a numeric language, identified by a string key.
 */
namespace Albelio.Solrimex.Api
{
    public class ApiG3TextValue
    {
        public string Key;
        public int Language { get; set; }
        public int Index;
        public string Text;
    }
}
