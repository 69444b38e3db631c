/*
 * Holds an expense declaration with its lines and derives rounded totals and display strings from
 * them. Each total getter sums the current lines on every read, so adding or editing lines changes
 * the totals at once, and a null line list yields zero. The string getters format those totals
 * with two decimals and turn a period decimal separator into a comma. No builds a number from the
 * resource name and the clock and caches it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Albelio.Solrimex.Api
{
    public class ApiDeclaration
    {
        public string ResourceName { get; set; }

        public string ResourceNo { get; set; }

        public string Iban { get; set; }

        public DateTime DeclartionDate { get; set; }

        public string EmployeeNumber { get; set; }

        public List<ApiDeclarationLine> DeclarationLines { get; set; }

        /// <summary>
        /// Left unset, this reads as Unchanged, the enum's zero value.
        /// </summary>
        public SyncStatus SyncStatus { get; set; }

        public string Guid { get; set; }

        public decimal TotalPriceExclTax
        {
            get
            {
                if (DeclarationLines == null) return decimal.Zero;
                return Math.Round(DeclarationLines.Sum(x => x.TotalPriceExclTax), 2);
            }
        }

        public decimal TotalPriceInclTax
        {
            get
            {
                if (DeclarationLines == null) return decimal.Zero;
                return Math.Round(DeclarationLines.Sum(x => x.TotalPriceInclTax), 2);
            }
        }

        public decimal TotalTax
        {
            get
            {
                if (DeclarationLines == null) return decimal.Zero;
                // Both sums are rounded before subtracting, so the tax always matches the two
                // rounded totals; e.g. incl 12.105 rounds to 12.10 (decimal Math.Round rounds
                // halves to even), excl 10.004 rounds to 10.00, and tax is 2.10.
                var total = Math.Round(DeclarationLines.Sum(x => x.TotalPriceExclTax), 2);
                var totalInc = Math.Round(DeclarationLines.Sum(x => x.TotalPriceInclTax), 2);
                return Math.Round((totalInc - total), 2);
            }
        }

        public string TotalTaxAsString
        {
            get
            {
                return TotalTax.ToString("#0.00").Replace(".", ",");
            }
        }

        public string TotalPriceExclTaxAsString
        {
            get
            {
                return TotalPriceExclTax.ToString("#0.00").Replace(".", ",");
            }
        }

        public string TotalPriceInclTaxAsString
        {
            get
            {
                return TotalPriceInclTax.ToString("#0.00").Replace(".", ",");
            }
        }

        public string DeclartionDateAsString
        {
            get
            {
                // Day, month and four-digit year separated by dashes, e.g. 05-03 followed by the
                // year.
                return DeclartionDate.ToString("dd-MM-yyyy");
            }
        }

        private string no;

        public string No
        {
            get
            {
                // Computed once, on the first read where ResourceName is not blank, then kept; a
                // read before the name is set returns null and tries again next time.
                if (no == null && !string.IsNullOrWhiteSpace(ResourceName))
                {
                    // Name, year, day of year (1 to 366) and second (0 to 59) are joined without
                    // padding or separators, and No never changes after this.
                    no = string.Format("{0}{1}{2}{3}", ResourceName, DateTime.Now.Year, DateTime.Now.DayOfYear, DateTime.Now.Second);
                }

                return no;
            }
        }
    }
}
