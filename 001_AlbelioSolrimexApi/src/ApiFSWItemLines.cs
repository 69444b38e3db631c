/*
 * Describes one item line of a worksheet with item number, unit, quantity and a processed flag.
 * The GUID and sync status members are auto-properties, and the rest are public fields.
 */
namespace Albelio.Solrimex.Api
{
    public class ApiFSWItemLines
    {
        public string Key;
        public string Worksheet_No;
        public int Line_No;
        public bool Line_NoSpecified;
        public string Item_No;
        public string Unit_of_Measure;
        public decimal Quantity;
        public bool QuantitySpecified;
        public bool Line_Processed;
        public string GuidReference { get; set; }
        public string LocalGuid { get; set; }
        public LocalRecordStatus RecordStatus { get; set; }
        public SyncStatus SyncStatus { get; set; }
    }
}
