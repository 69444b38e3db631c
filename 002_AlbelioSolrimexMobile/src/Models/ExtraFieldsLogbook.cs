/*
 * Stores one typed caption tied to a Service_Order_No as a SQLite row whose primary key is
 * InternalKey, not Key.
 */
using SQLite;

namespace Albelio.Solrimex.Mobile.Models
{
    public class ExtraFieldsLogbook
    {
        [PrimaryKey]
        public string InternalKey { get; set; }
        public string Key { get; set; }
        public string Service_Order_No { get; set; }
        public string Type { get; set; }
        public string Caption { get; set; }
        public string GuidReference { get; set; }
        public string LocalGuid { get; set; }
    }
}
