/*
 * Records a quantity booked by a resource against a cost object on a worksheet, with a free-text
 * HourComment, as a SQLite row keyed by InternalKey.
 */
using Albelio.Solrimex.Api;
using SQLite;

namespace Albelio.Solrimex.Mobile.Models
{
    public class FSWorksheetHourline
    {
        [PrimaryKey]
        public string InternalKey { get; set; }
        public string Key { get; set; }
        public string Worksheet_No { get; set; }
        public int Line_No { get; set; }
        public bool Line_NoSpecified { get; set; }
        public string Resource_No { get; set; }
        public string Cost_Object { get; set; }
        public string Cost_Object_Name { get; set; }
        public decimal Quantity { get; set; }
        /// <summary>
        /// Stored beside Quantity; a Quantity of 0 alone does not show whether a value was given.
        /// </summary>
        public bool QuantitySpecified { get; set; }
        public bool Line_Processed { get; set; }
        public bool Line_ProcessedSpecified { get; set; }
        public string HourComment { get; set; }
        public string LocalGuid { get; set; }
        public string GuidReference { get; set; }
        public LocalRecordStatus RecordStatus { get; set; }
        public SyncStatus SyncStatus { get; set; }
    }
}
