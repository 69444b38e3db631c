/*
 * Stores one line under a Solution_description_code, with a line number, an Index, an IsHeader
 * flag and an int Text column.
 */
using SQLite;

namespace Albelio.Solrimex.Mobile.Models
{
    public class SolutionDescription
    {
        [PrimaryKey]
        public string InternalKey { get; set; }
        public string Key { get; set; }
        public int Line { get; set; }
        public string Solution_description_code { get; set; }
        public bool IsHeader { get; set; }
        public int Index { get; set; }
        public int Text { get; set; }
    }
}
