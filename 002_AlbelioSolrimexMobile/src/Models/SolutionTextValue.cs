/*
 * Pairs an int Index with a text value in a SQLite row keyed by InternalKey.
 */
using SQLite;

namespace Albelio.Solrimex.Mobile.Models
{
    public class SolutionTextValue
    {
        [PrimaryKey]
        public string InternalKey { get; set; }
        public string Key { get; set; }
        public int Index { get; set; }
        public string Text { get; set; }
    }
}
