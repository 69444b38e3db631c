/*
 * Records one unit entered against a transit on a worksheet: quantity, unit of measure and price
 * code, solution, wizard line and question sequence, price book, status and finish details. It
 * also holds local GUID and sync properties.
 */
namespace Albelio.Solrimex.Api
{
    using System;

    public class ApiUnitInput
    {
        public string Key { get; set; }
        public decimal Quantity { get; set; }
        public string Worksheet_No { get; set; }
        public int Line_No { get; set; }
        /// <summary>
        /// This flag is kept apart from Line_No and is false by default, even after Line_No is set.
        /// </summary>
        public bool Line_NoSpecified { get; set; }
        public int Original_Line { get; set; }
        public int UnitDefLine { get; set; }
        public string Service_Order_No { get; set; }
        public string Transit_Code { get; set; }
        public string Transit_Line { get; set; }
        public string UnitPriceCode { get; set; }
        public string Unit_of_Measure { get; set; }
        public string Unit_of_Measure_Description { get; set; }
        public string Status { get; set; }
        public string Comment { get; set; }
        public string Solution_Code { get; set; }
        public int Wizard_Line { get; set; }
        public bool Processed_in_APP { get; set; }
        public string Question_Sequence { get; set; }
        public int Last_Base_Question { get; set; }
        public bool Is_Baseunit { get; set; }
        public string Unit_description { get; set; }
        public string Unit_Type { get; set; }
        public string Solution_Type { get; set; }
        public string Pricebook_code { get; set; }
        public DateTime Pricebook_index_date { get; set; }
        public string GuidReference { get; set; }
        public string LocalGuid { get; set; }
        public LocalRecordStatus RecordStatus { get; set; }
        public SyncStatus SyncStatus { get; set; }
        /// <summary>
        /// Finished and Date_Finished are independent; Date_Finished holds DateTime.MinValue until
        /// a caller sets it.
        /// </summary>
        public bool Finished { get; set; }
        public DateTime Date_Finished { get; set; }

        /// <summary>
        /// Copy_Status starts at the enum's zero value when not set.
        /// </summary>
        public Copy_Status Copy_Status { get; set; }
    }
}
