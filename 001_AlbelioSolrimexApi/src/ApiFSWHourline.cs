/*
 * Describes one hour line of a worksheet: resource, cost object, comment and quantity. It also
 * carries local sync bookkeeping through two GUID strings and two status enums.
 */
namespace Albelio.Solrimex.Api
{
    public class ApiFSWHourline
    {
        public string Key { get; set; }
        public string Worksheet_No { get; set; }
        public int Line_No { get; set; }
        /// <summary>
        /// This flag is separate from Line_No and is paired with it only by name; nothing in this
        /// class sets or checks it, so callers must keep the two consistent.
        /// </summary>
        public bool Line_NoSpecified { get; set; }
        public string Resource_No { get; set; }
        public string Cost_Object { get; set; }
        public string Cost_Object_Name { get; set; }
        public string HourComment { get; set; }
        public decimal Quantity { get; set; }
        public bool QuantitySpecified { get; set; }
        public bool Line_Processed { get; set; }
        public string GuidReference { get; set; }
        public string LocalGuid { get; set; }
        public LocalRecordStatus RecordStatus { get; set; }
        public SyncStatus SyncStatus { get; set; }
    }
}
