/*
 * Records a transit as entered on a worksheet. It repeats most ApiTransitDef fields and adds the
 * worksheet number and line, the service order number, decimal hours, and local GUID and sync
 * status properties.
 */
namespace Albelio.Solrimex.Api
{
    public class ApiTransitInput
    {
        public string Key;

        public string Worksheet_No;
        public int Line_No;
        /// <summary>
        /// This flag is separate from Line_No, and nothing here sets it when Line_No changes.
        /// </summary>
        public bool Line_NoSpecified;
        public string Service_Order_No;
        public string Code;
        public string Indication;
        public string Reference;
        public string Construction;
        public string ConstructionFull;
        public string Floor;
        public string Room;
        public string Comment;
        public string Fire_Retardancy_Factor;
        public string Fire_Retardancy_FactorFull;
        public TransitStatus Status;
        public bool Processed;
        public string Floor_plan;
        public string Location_code;
        public int x_plan;
        public int y_plan;
        public int Last_Step;
        public string Construction_Category_Full;
        public string Construction_Category;
        public string Extra1;
        public string Extra2;
        public decimal Hours;
        public string Original_Code;

        /// <summary>
        /// GuidReference and LocalGuid are plain strings that nothing here fills, so a new input
        /// starts with both null.
        /// </summary>
        public string GuidReference { get; set; }
        public string LocalGuid { get; set; }
        public LocalRecordStatus RecordStatus { get; set; }
        public SyncStatus SyncStatus { get; set; }
    }
}
