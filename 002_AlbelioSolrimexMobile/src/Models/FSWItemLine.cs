/*
 * Represents one item line of a worksheet as a SQLite row keyed by InternalKey and linked to its
 * worksheet only by the Worksheet_No string.
 */
using Albelio.Solrimex.Api;
using SQLite;

namespace Albelio.Solrimex.Mobile.Models
{
    public class FSWItemLine
    {
        [PrimaryKey]
        public string InternalKey { get; set; }
        public string Key { get; set; }
        public string Worksheet_No { get; set; }
        public int Line_No { get; set; }
        /// <summary>
        /// Kept as its own column beside Line_No, because a Line_No of 0 alone does not show
        /// whether a value was given.
        /// </summary>
        public bool Line_NoSpecified { get; set; }
        public string Item_No { get; set; }
        public string Unit_of_Measure { get; set; }
        public decimal Quantity { get; set; }
        public bool QuantitySpecified { get; set; }
        public bool Line_Processed { get; set; }
        public bool Line_ProcessedSpecified { get; set; }
        public string GuidReference { get; set; }
        public string LocalGuid { get; set; }
        public LocalRecordStatus RecordStatus { get; set; }
        public SyncStatus SyncStatus { get; set; }
    }
}
