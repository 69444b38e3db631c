/*
 * Holds a unit price book entry as public fields: book type, code and index date, unit code,
 * description and unit of measure.
 */
namespace Albelio.Solrimex.Api
{
    using System;

    public class ApiUnitPricebook
    {
        public string Key;
        public Price_Book_Type Price_Book_Type;
        public string Price_Book_Code;
        public DateTime Index_Date;
        public string Code;
        public string Description;
        public string Unit_of_Measure;
        public string Unit_of_Measure_Description;
    }
}
