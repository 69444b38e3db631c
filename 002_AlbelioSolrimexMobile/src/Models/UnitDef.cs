/*
 * Defines one unit line for a transit in a service order, stored as a SQLite row keyed by
 * InternalKey. It holds the unit price code, quantity, unit of measure, solution, wizard line,
 * question sequence, price book data and finish state. It has no LocalGuid, GuidReference or sync
 * fields, unlike UnitInput, which repeats most of these columns.
 */
using System;
using SQLite;

namespace Albelio.Solrimex.Mobile.Models
{
    public class UnitDef
    {
        [PrimaryKey]
        public string InternalKey { get; set; }
        public string Key { get; set; }
        /// <summary>
        /// Most int, decimal and date fields here have a Specified flag; Last_Base_Question,
        /// Finished and Date_Finished do not, so 0, false and MinValue there also cover a value
        /// never given.
        /// </summary>
        public int Last_Line_No { get; set; }
        public bool Last_Line_NoSpecified { get; set; }
        public int Original_Line { get; set; }
        public bool Original_LineSpecified { get; set; }
        public string Service_Order_No { get; set; }
        public string Transit_Code { get; set; }
        public string Transit_Line { get; set; }
        public string UnitPriceCode { get; set; }
        public decimal Quantity { get; set; }
        public bool QuantitySpecified { get; set; }
        public string Unit_of_Measure { get; set; }
        public string Status { get; set; }
        public string Comment { get; set; }
        public string Solution_Code { get; set; }
        public int Wizard_Line { get; set; }
        public bool Wizard_LineSpecified { get; set; }
        public bool Processed_in_APP { get; set; }
        public bool Processed_in_APPSpecified { get; set; }
        public bool Is_Baseunit { get; set; }
        public bool Is_BaseunitSpecified { get; set; }
        public string Pricebook_code { get; set; }
        public DateTime Pricebook_index_date { get; set; }
        public bool Pricebook_index_dateSpecified { get; set; }
        public string Unit_description { get; set; }
        public string Unit_Type { get; set; }
        public string Unit_of_Measure_Description { get; set; }
        public string Question_Sequence { get; set; }
        public int Last_Base_Question { get; set; }
        public bool Finished { get; set; }
        public DateTime Date_Finished { get; set; }
        public string Solution_Type { get; set; }
    }
}
