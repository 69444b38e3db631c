/*
 * Pairs an int Index with Text, keyed by InternalKey; ToString returns Text for display.
 */
using SQLite;

namespace Albelio.Solrimex.Mobile.Models
{
    public class TextValue
    {
        [PrimaryKey]
        public string InternalKey { get; set; }
        public string Key { get; set; }
        public int Index { get; set; }
        public string Text { get; set; }

        public override string ToString() => Text;
    }
}
