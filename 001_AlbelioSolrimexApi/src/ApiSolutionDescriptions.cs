/*
 * Holds one line of a solution description by code, with a header flag and integer Index and Text.
 */
namespace Albelio.Solrimex.Api
{
    public class ApiSolutionDescriptions
    {
        public string Key { get; set; }
        public int Line { get; set; }
        public string Solution_description_code { get; set; }
        public bool IsHeader { get; set; }
        public int Index { get; set; }
        public int Text { get; set; }
    }
}
