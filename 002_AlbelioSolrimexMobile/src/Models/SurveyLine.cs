/*
 * Records one surveyed transit with its code, indication, construction, floor, room, fire
 * retardancy factor, floor plan position, hours and step, as a SQLite row keyed by InternalKey.
 * Short and Full variants of construction, construction category and retardancy factor are kept
 * side by side as separate strings. SyncStatus and RecordStatus hold its local state.
 */
using Albelio.Solrimex.Api;
using SQLite;

namespace Albelio.Solrimex.Mobile.Models
{
    public class SurveyLine
    {
        [PrimaryKey]
        public string InternalKey { get; set; }
        public string Key { get; set; }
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
        public string Floor_plan { get; set; }
        public string Location_code { get; set; }
        /// <summary>
        /// x_plan and y_plan are ints that read 0 until set; the Specified flags beside them are
        /// stored separately.
        /// </summary>
        public int x_plan { get; set; }
        public bool x_planSpecified { get; set; }
        public int y_plan { get; set; }
        public bool y_planSpecified { get; set; }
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
        public string Original_Code { get; set; }
    }
}
