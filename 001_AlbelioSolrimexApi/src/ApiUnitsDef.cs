/*
 * Holds a unit definition for a transit on a service order, as public fields plus two properties.
 * It covers line numbers, price code, quantity and unit, status and comment, solution, wizard,
 * base unit, price book and finish details.
 */
namespace Albelio.Solrimex.Api
{
    using System;

    public class ApiUnitsDef
    {
        public string Key;
        
        public int Last_Line_No;
        public int Original_Line;
        public string Service_Order_No;
        public string Transit_Code;
        public string Transit_Line;
        public string UnitPriceCode;
        public decimal Quantity;
        public string Unit_of_Measure;
        public string Unit_of_Measure_Description;
        public string Status;
        public string Comment;
        public string Solution_Type { get; set; }
        public string Solution_Code;
        /// <summary>
        /// Wizard_LineSpecified and Is_BaseunitSpecified are separate flags, and nothing here sets
        /// them together with their values.
        /// </summary>
        public int Wizard_Line;
        public bool Wizard_LineSpecified;
        public bool Processed_in_APP;
        public bool Is_Baseunit;
        public string Unit_Type;
        public bool Is_BaseunitSpecified;
        public string Pricebook_code;
        public DateTime Pricebook_index_date;
        public string Unit_description;
        public string Question_Sequence;
        public int Last_Base_Question;
        public bool Finished;
        public DateTime Date_Finished;
        public Copy_Status Copy_Status { get; set; }
    }
}
