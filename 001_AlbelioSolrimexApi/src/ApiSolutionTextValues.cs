/*
 * Holds one indexed text in a numeric language under a string key.
 */
namespace Albelio.Solrimex.Api
{

    public class ApiSolutionTextValues
    {
        public string Key { get; set; }
        public int Index { get; set; }
        public string Text { get; set; }
        public int Language { get; set; }
    }
}
