/*
 * Pairs a price book code and date with a last modified time.
 */
namespace Albelio.Solrimex.Api
{
    using System;

    public class ApiWizardDate
    {
        public string PriceBookCode { get; set; }
        public DateTime PriceBookDate { get; set; }
        public DateTime LastModified { get; set; }
    }
}
