/*
 * Holds selectable code and text options grouped by Kind and Type with an Order number, plus an
 * OptionViewModel wrapper that carries no SQLite attributes.
 */
using SQLite;

namespace Albelio.Solrimex.Mobile.Models
{
    public class OptionViewModel{
        public string Option { get; set; }
    }
    public class Option
    {
        [PrimaryKey]
        public string InternalKey { get; set; }
        public string Key { get; set; }
        public string Kind { get; set; }
        public string Type { get; set; }
        public string Code { get; set; }
        public string textvalue { get; set; }
        public int Order { get; set; }
        public override string ToString() => textvalue;
    }
}
