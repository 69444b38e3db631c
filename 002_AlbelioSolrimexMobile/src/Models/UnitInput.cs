/*
 * Holds one unit line on a worksheet as a SQLite row keyed by InternalKey. It repeats most UnitDef
 * columns and adds Worksheet_No, UnitDefLine, ProductsPlaced, Copy_Status and local record and
 * sync state. Quantity is declared first but is an ordinary column, and unlike in UnitDef it has
 * no Specified flag.
 */
using System;
using Albelio.Solrimex.Api;
using SQLite;

namespace Albelio.Solrimex.Mobile.Models
{
    public class UnitInput
    {
        public decimal Quantity { get; set; }
        [PrimaryKey]
        public string InternalKey { get; set; }
        public string Key { get; set; }
        public string Worksheet_No { get; set; }
        public int Line_No { get; set; }
        public bool Line_NoSpecified { get; set; }
        public int Original_Line { get; set; }
        /// <summary>
        /// A plain int that reads 0 until set; nothing in this class ties it to a UnitDef row.
        /// </summary>
        public int UnitDefLine { get; set; }

        public bool Original_LineSpecified { get; set; }
        public string Service_Order_No { get; set; }
        public string Transit_Code { get; set; }
        public string Transit_Line { get; set; }
        public string UnitPriceCode { get; set; }
        public string Unit_of_Measure { get; set; }
        public string Status { get; set; }
        public string Comment { get; set; }
        public string Solution_Code { get; set; }
        public int Wizard_Line { get; set; }
        public bool Wizard_LineSpecified { get; set; }
        public bool Processed_in_APP { get; set; }
        public bool Processed_in_APPSpecified { get; set; }
        public string Question_Sequence { get; set; }
        public int Last_Base_Question { get; set; }
        public bool Is_Baseunit { get; set; }
        public string Unit_Type { get; set; }
        public bool Is_BaseunitSpecified { get; set; }
        public string Unit_description { get; set; }
        public string Pricebook_code { get; set; }
        public DateTime Pricebook_index_date { get; set; }
        public bool Pricebook_index_dateSpecified { get; set; }
        public string LocalGuid { get; set; }
        public string GuidReference { get; set; }
        public SyncStatus SyncStatus { get; set; }
        public LocalRecordStatus RecordStatus { get; set; }

        public string Unit_of_Measure_Description { get; set; }
        public string Solution_Type { get; set; }
        /// <summary>
        /// An int count that starts at 0; this class never recomputes it.
        /// </summary>
        public int ProductsPlaced { get; set; }
        public bool Finished { get; set; }
        public DateTime Date_Finished { get; set; }
        public Copy_Status Copy_Status { get; set; }
    }
}
