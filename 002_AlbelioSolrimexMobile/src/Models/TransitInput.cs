/*
 * Holds a transit tied to a worksheet line and service order as a SQLite row keyed by InternalKey.
 * It adds hours, Senbased group, MAC and port, order type and local sync state to the transit
 * fields. Worksheet_No and Line_No are plain columns with no uniqueness rule, since only
 * InternalKey is the primary key.
 */
using Albelio.Solrimex.Api;
using SQLite;

namespace Albelio.Solrimex.Mobile.Models
{
    public class TransitInput
    {
        [PrimaryKey]
        public string InternalKey { get; set; }
        public string Key { get; set; }
        public string Worksheet_No { get; set; }
        public int Line_No { get; set; }
        public bool Line_NoSpecified { get; set; }
        public string Service_Order_No { get; set; }
        public string Code { get; set; }
        public string Indication { get; set; }
        public string Reference { get; set; }
        public string Construction { get; set; }
        public string ConstructionFull { get; set; }
        public string Floor { get; set; }
        public string Room { get; set; }
        public string Comment { get; set; }
        public string Fire_Retardancy_Factor { get; set; }
        public string Fire_Retardancy_FactorFull { get; set; }
        public TransitStatus Status { get; set; }
        public bool StatusSpecified { get; set; }
        public bool Processed { get; set; }
        public bool ProcessedSpecified { get; set; }
        public string Floor_plan { get; set; }
        public string Location_code { get; set; }
        public int x_plan { get; set; }
        public bool x_planSpecified { get; set; }
        public int y_plan { get; set; }
        public bool y_planSpecified { get; set; }

        /// <summary>
        /// LocalGuid and GuidReference are separate from InternalKey and Key; none of these four is
        /// generated by this class.
        /// </summary>
        public string LocalGuid { get; set; }
        public string GuidReference { get; set; }
        public SyncStatus SyncStatus { get; set; }
        public LocalRecordStatus RecordStatus { get; set; }

        public int Last_Step { get; set; }
        public string Construction_Category_Full { get; set; }
        public string Construction_Category { get; set; }
        public string Extra1 { get; set; }
        public string Extra2 { get; set; }
        public decimal Hours { get; set; }
        public int Transit_Type { get; set; }
        public string SenbasedGroup { get; set; }
        public string SenbasedMac { get; set; }
        /// <summary>
        /// SenbasedPort is an int with no Specified flag, so it reads 0 when no port is set.
        /// </summary>
        public int SenbasedPort { get; set; }
        public string Original_Code { get; set; }
        public string OrderType { get; set; }

        public TransitsOnWorksheetType TransitsOnWorksheetType { get; set; }
    }
}
