/*
 * Stores one indication code and description per service order; ToString returns Description for
 * display.
 */
using SQLite;

namespace Albelio.Solrimex.Mobile.Models
{
    public class TransitIndication
    {
        [PrimaryKey]
        public string InternalKey { get; set; }

        public string Key { get; set; }

        public string Service_Order_No { get; set; }

        public string Code { get; set; }

        public string Description { get; set; }

        public override string ToString() => Description;
    }
}
