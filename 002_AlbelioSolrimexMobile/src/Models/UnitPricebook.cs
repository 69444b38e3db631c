/*
 * Stores one unit price code with its description and unit of measure under a price book code,
 * type and index date, keyed by InternalKey.
 */
using System;
using Albelio.Solrimex.Api;
using SQLite;

namespace Albelio.Solrimex.Mobile.Models
{
    public class UnitPricebook
    {
        [PrimaryKey]
        public string InternalKey { get; set; }
        public string Key { get; set; }
        public Price_Book_Type Price_Book_Type { get; set; }
        public string Price_Book_Code { get; set; }
        public DateTime Index_Date { get; set; }
        public string Code { get; set; }
        public string Description { get; set; }
        public string Unit_of_Measure { get; set; }
        public string Unit_of_Measure_Description { get; set; }
    }
}
