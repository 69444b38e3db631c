/*
 * A code-and-text pair stored by InternalKey; ToString returns textvalue, so displaying the object
 * as text shows it.
 */
using SQLite;

namespace Albelio.Solrimex.Mobile.Models
{
    public class InspectionCategory
    {
        [PrimaryKey]
        public string InternalKey { get; set; }
        public string Key { get; set; }
        public string Code { get; set; }
        public string textvalue { get; set; }
        public override string ToString() => textvalue;
    }
}
