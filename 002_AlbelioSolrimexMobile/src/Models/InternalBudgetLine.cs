/*
 * Stores a quantity for an item and unit price code under a price book code and index date, as a
 * SQLite row keyed by InternalKey.
 */
using System;
using SQLite;

namespace Albelio.Solrimex.Mobile.Models
{
    public class InternalBudgetLine
    {
        [PrimaryKey]
        public string InternalKey { get; set; }
        public string Key { get; set; }
        public string Price_Book_Code { get; set; }
        public DateTime Index_Date { get; set; }
        public string Unit_Price_Code { get; set; }
        public string Item_No { get; set; }
        public decimal Quantity { get; set; }
    }
}
