/*
 * Holds a worksheet header: numbers linking it to a work order and a service order, dates, status,
 * line counts, price book and resource details, and a transmission status. Most value-typed
 * members have a paired Specified flag that nothing here sets.
 */
namespace Albelio.Solrimex.Api
{
    using System;

    public class ApiFSWorksheet
    {
        public string Key { get; set; }
        public string No { get; set; }
        public WorksheetType worksheetType { get; set; }
        public string Description { get; set; }
        public string Work_Order_No { get; set; }
        public string Service_Order_No { get; set; }
        /// <summary>
        /// An unset DateTime member holds DateTime.MinValue. The paired Specified flag is the only
        /// means this class has to mark a date as absent.
        /// </summary>
        public DateTime Worksheet_Date { get; set; }
        public bool Worksheet_DateSpecified { get; set; }
        public WorkSheetStatus Status { get; set; }
        public bool StatusSpecified { get; set; }
        public DateTime Date_Created { get; set; }
        public bool Date_CreatedSpecified { get; set; }
        public DateTime Date_Modified { get; set; }
        public bool Date_ModifiedSpecified { get; set; }
        public string No_Series { get; set; }
        /// <summary>
        /// The transit, hour and item line counts are stored integers and are not computed from any
        /// list. They can therefore differ from the lines actually held in ApiFSWorkSheetFull.
        /// </summary>
        public int No_of_Transit_Lines { get; set; }
        public bool No_of_Transit_LinesSpecified { get; set; }
        public int No_of_Hour_Lines { get; set; }
        public bool No_of_Hour_LinesSpecified { get; set; }
        public int No_of_Item_Lines { get; set; }
        public bool No_of_Item_LinesSpecified { get; set; }
        public string Price_Book_Code { get; set; }
        public DateTime Price_Book_Index_Date { get; set; }
        public bool Price_Book_Index_DateSpecified { get; set; }
        public string Resource_No { get; set; }
        public string Resource_Name { get; set; }
        public Transmission_Status Transmission_Status { get; set; }
        public bool Work_Order_Finished { get; set; }
    }
}
