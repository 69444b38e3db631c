/*
 * Holds a budget line as public fields: price book code and index date, unit price code, item and
 * quantity.
 */
namespace Albelio.Solrimex.Api
{
    using System;

    public class ApiInternalBudgetLine
    {
        public string Key;
        public string Price_Book_Code;
        public DateTime Index_Date;
        public string Unit_Price_Code;
        public string Item_No;
        public decimal Quantity;
    }
}
