/*
 * Describes one line of a declaration with its amount, prices, tax, category, an order number,
 * image references and display strings. The price totals are set by callers, and ApiDeclaration
 * sums TotalPriceExclTax and TotalPriceInclTax across its lines.
 */
using System.Collections.Generic;

namespace Albelio.Solrimex.Api
{
    public class ApiDeclarationLine
    {
        public ApiDeclarationLine()
        {
            // Starts with an empty list so callers can add images without a null check, unless
            // Images is later set to null.
            Images = new List<string>();
        }

        public decimal Amount { get; set; }

        public string Description { get; set; }

        public decimal TotalPriceExclTax { get; set; }

        public decimal Tax { get; set; }

        public decimal TotalPriceInclTax { get; set; }

        public string Category { get; set; }

        public string Guid { get; set; }

        public string SoNumber { get; set; }

        public List<string> Images { get; set; }

        /// <summary>
        /// Amount
        /// </summary>
        public string AmountAsString
        {
            get
            {
                return Amount.ToString("#0.00").Replace(".", ",");
            }
        }

        /// <summary>
        /// TotalPriceExclTax
        /// </summary>
        public string TotalPriceExclTaxAsString
        {
            get
            {
                return TotalPriceExclTax.ToString("#0.00").Replace(".", ",");
            }
        }

        /// <summary>
        /// TotalTax
        /// </summary>
        public string TotalTaxAsString
        {
            get
            {
                // The tax shown is the difference of the two price totals, not the Tax property,
                // and is only rounded by the format; e.g. 12.10 minus 10.00 shows 2,10.
                return (TotalPriceInclTax - TotalPriceExclTax).ToString("#0.00").Replace(".", ",");
            }
        }

        /// <summary>
        /// TotalPriceInclTax
        /// </summary>
        public string TotalPriceInclTaxAsString
        {
            get
            {
                return TotalPriceInclTax.ToString("#0.00").Replace(".", ",");
            }
        }
    }
}
