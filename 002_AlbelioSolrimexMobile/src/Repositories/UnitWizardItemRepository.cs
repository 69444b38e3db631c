/*
 * Queries wizard option data kept in a separate SQLite database per price book, opened through
 * App.WizardDatabase under the name FormatName builds from the price book code and date. Callers
 * pass filters as column/value pairs, and the filter-based methods turn them into a WHERE clause
 * in which any column whose name lacks "Question" also accepts the wildcard value 999999. When a
 * precomputed table named after the column (field_TABLE) or after the unit type
 * (UnitWizardItem_Unit_Type_type_TABLE) exists in sqlite_master, it is read instead of the full
 * UnitWizardItem table. Most methods keep only rows whose Unit_Type is WIZARD. Results come back
 * as distinct entries, which resolve their display text lazily, as solution rows, or as whole
 * UnitWizardItem rows.
 */
using Albelio.Solrimex.Mobile.Models;
using Albelio.Solrimex.MobileMaui;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Albelio.Solrimex.Mobile.Repositories
{
    public class UnitWizardItemRepository
    {
        /// <summary>
        /// Lower-cases the code, removes spaces and appends the day as eight digits (yyyyMMdd), so
        /// "Std Book" becomes "stdbook_" followed by the date. The time of day is dropped, so every
        /// call for the same code and calendar day opens the same database.
        /// </summary>
        public static String FormatName(string pricebookcode, DateTime pricebookdate)
        {
            return pricebookcode.ToLower().Replace(" ", "") + "_" + pricebookdate.ToString("yyyyMMdd");
        }
        public static List<UnitWizardItemDistictViewModel> FindDistict(string field, string pricebookcode, DateTime pricebookdate)
        {
            var dbConnection = App.WizardDatabase(FormatName(pricebookcode, pricebookdate)).Connection;
            List<UnitWizardItemDistictViewModel> result = null;
            // Asks sqlite_master whether a precomputed table for this column exists. If it does,
            // all its rows are read and only those with Entry above 0 are kept, with no WIZARD
            // filter and no sorting in that branch.
            if (dbConnection.ExecuteScalar<int>("SELECT count(*) FROM sqlite_master WHERE type=? AND name = ?", "table", field + "_TABLE") > 0)
            {
                result = dbConnection
                    .Query<UnitWizardItemDistictViewModel>("SELECT * FROM "+field+"_TABLE")
                    .FindAll(x => x.Entry > 0)
                    .ToList();
            } else
            {
                // Fallback: distinct values of the column straight from UnitWizardItem, enabled
                // rows only, with the 999999 wildcard left out. In memory it then keeps Entry
                // above 0 and Unit_Type WIZARD, and sorts ascending by Entry.
                var query = string.Format("SELECT DISTINCT " + field + " as Entry, Unit_Type FROM UnitWizardItem where Enabled_for_APP = 1 AND {0} <> 999999", field);
                result = App.WizardDatabase(FormatName(pricebookcode, pricebookdate)).Connection.Query<UnitWizardItemDistictViewModel>(query, pricebookcode, pricebookdate.Date).Where(x => x.Entry > 0 && x.Unit_Type.Equals("WIZARD")).OrderBy(x => x.Entry).ToList();
            }


            return result;
        }

        /// <summary>
        /// Builds one bracketed condition per filter pair and repeats the exclusion of the wildcard
        /// for the requested column. Example with field Width and filter
        /// [(Height,3),(Question_A,1)]: "(Height = 3 OR Height = 999999) AND Width &lt;&gt; 999999
        /// AND (Question_A = 1) AND Width &lt;&gt; 999999".
        /// </summary>
        public static List<UnitWizardItemDistictViewModel> FindDistictBy(string field, List<KeyValuePair<string, int>> filter, string pricebookcode, DateTime pricebookdate, bool enabledForApp)
        {

            String where = "";
            foreach (KeyValuePair<string, int> par in filter)
            {
                if (where.Length > 0)
                {
                    where += " AND ";
                }

                where += "(" + par.Key + " = " + par.Value.ToString();
                if (!par.Key.Contains("Question"))
                {
                    where += " OR " + par.Key + " = 999999";
                }
                where += ") AND " + field + " <> 999999";
            }

            var dbConnection = App.WizardDatabase(FormatName(pricebookcode, pricebookdate)).Connection;
            List<UnitWizardItemDistictViewModel> result = null;

            // Only these column names are looked up as precomputed tables; every other column
            // always reads UnitWizardItem. The first name must match exactly, while the other two
            // also match longer names that contain them.
            var sqlWizardItemField = field.Equals("Contruction_Category") || field.Contains("Fire_retardancy_factor") || field.Contains("Constuction_Part");
            var tableCount = 0;
            if (sqlWizardItemField)
            {
                tableCount = dbConnection.ExecuteScalar<int>("SELECT count(*) FROM sqlite_master WHERE type=? AND name = ?", "table", field + "_TABLE");
            }

            // The precomputed table is queried with the same WHERE clause, then filtered to WIZARD
            // and sorted by Entry. Unlike the fallback, this branch keeps an Entry of 0.
            if (tableCount > 0)
            {


                result = dbConnection
                    .Query<UnitWizardItemDistictViewModel>("SELECT DISTINCT " + field + " as Entry, Unit_Type FROM " + field + "_TABLE WHERE Enabled_for_APP = " + (enabledForApp ? "1" : "0") + " AND " + where)
                    .Where(x => x.Unit_Type.Equals("WIZARD"))
                    .OrderBy(x => x.Entry)
                    .ToList();
            }
            else
            {
                var query = "SELECT DISTINCT " + field + " as Entry, Unit_Type FROM UnitWizardItem WHERE Enabled_for_APP=" + (enabledForApp ? "1" : "0") + " AND " + where;

                // The fallback also drops rows whose Entry is 0 before sorting.
                result = dbConnection.Query<UnitWizardItemDistictViewModel>(query, pricebookcode, pricebookdate).Where(x => x.Unit_Type.Equals("WIZARD") && x.Entry != 0).OrderBy(x => x.Entry).ToList();
            }


            return result;
        }

        /// <summary>
        /// Same as the full overload, restricted to rows enabled for the app.
        /// </summary>
        public static List<UnitWizardItemDistictViewModel> FindDistictBy(string field, List<KeyValuePair<string, int>> filter, string pricebookcode, DateTime pricebookdate)
        {
            return FindDistictBy(field, filter, pricebookcode, pricebookdate, true);
        }

        /// <summary>
        /// Uses the same filter clause as FindDistictBy, without the per-column wildcard exclusion.
        /// SQL sorts the rows by Line_no, and FindAll then keeps only WIZARD rows in that order.
        /// </summary>
        public static List<UnitWizardItemImplementationViewModel> FindSolutions(List<KeyValuePair<string, int>> filter, string pricebookcode, DateTime pricebookdate, bool enabledForApp)
        {
            String where = "";
            foreach (KeyValuePair<string, int> par in filter)
            {
                if (where.Length > 0)
                {
                    where += " AND ";
                }
                where += "(" + par.Key + " = " + par.Value.ToString();
                if (!par.Key.Contains("Question"))
                {
                    where += " OR " + par.Key + " = 999999";
                }
                where += ")";
            }
            var query = "SELECT DISTINCT Solution_code, unit_code, " +
                "start_unit_code, base_unit, Line_No, Unit_Type, Last_Base_Question, Unit_Type " +
                " FROM UnitWizardItem WHERE " + where + "  AND Enabled_for_APP=" + (enabledForApp ? "1" : "0") + " ORDER BY Line_no";

            return App.WizardDatabase(FormatName(pricebookcode, pricebookdate)).Connection.Query<UnitWizardItemImplementationViewModel>(query, pricebookcode, pricebookdate).FindAll(x=>x.Unit_Type.Equals("WIZARD"));
        }

        /// <summary>
        /// Same filter and ordering as FindSolutions but returns whole UnitWizardItem rows, again
        /// limited to WIZARD.
        /// </summary>
        public static List<UnitWizardItem> FindWizardItemBasedOnFilters(List<KeyValuePair<string, int>> filter, string pricebookcode, DateTime pricebookdate, bool enabledForApp)
        {
            String where = "";
            foreach (KeyValuePair<string, int> par in filter)
            {
                if (where.Length > 0)
                {
                    where += " AND ";
                }
                where += "(" + par.Key + " = " + par.Value.ToString();
                if (!par.Key.Contains("Question"))
                {
                    where += " OR " + par.Key + " = 999999";
                }
                where += ")";
            }
            var query = "SELECT * FROM UnitWizardItem WHERE " + where + "  AND Enabled_for_APP=" + (enabledForApp ? "1" : "0") + " ORDER BY Line_no";

            return App.WizardDatabase(FormatName(pricebookcode, pricebookdate)).Connection.Query<UnitWizardItem>(query, pricebookcode, pricebookdate).FindAll(x => x.Unit_Type.Equals("WIZARD"));
        }

        /// <summary>
        /// Four wizard types may have a precomputed per-type table. When that table exists, its
        /// rows are returned without a Unit_Type filter and without sorting. Otherwise
        /// UnitWizardItem is filtered by the bound type and sorted by Line_No. Neither branch
        /// applies the WIZARD check.
        /// </summary>
        public static List<UnitWizardItemImplementationViewModel> FindSolutionsByType(string wizardType, string pricebookcode, DateTime pricebookdate, bool enabledForApp)
        {
            var dbConnection = App.WizardDatabase(FormatName(pricebookcode, pricebookdate)).Connection;
            if (wizardType.Equals("UNIT") || wizardType.Equals("BASEUNIT") || wizardType.Equals("TOESLAG") || wizardType.Equals("OVERIG"))
            {
                var table = "UnitWizardItem_Unit_Type_" + wizardType + "_TABLE";
                if (dbConnection.ExecuteScalar<int>("SELECT count(*) FROM sqlite_master WHERE type=? AND name = ?", "table", table) > 0)
                {
                    var query = "SELECT DISTINCT Solution_code, unit_code, start_unit_code, base_unit, Line_No, Unit_Type, Last_Base_Question" +
                        " FROM " + table + " WHERE Enabled_for_APP=" + (enabledForApp ? "1" : "0");
                    
                    return dbConnection.Query<UnitWizardItemImplementationViewModel>(query);
                }
            }
            
            var query2 = "SELECT DISTINCT Solution_code, unit_code, start_unit_code, base_unit, Line_No, Unit_Type, Last_Base_Question" +
                " FROM UnitWizardItem WHERE Enabled_for_APP=" + (enabledForApp ? "1" : "0") + " AND " +
                "Unit_Type = ?";

            return dbConnection.Query<UnitWizardItemImplementationViewModel>(query2, wizardType).OrderBy(x=>x.Line_No).ToList();
        }

        public static List<UnitWizardItemImplementationViewModel> FindSolutions(List<KeyValuePair<string, int>> filter, string pricebookcode, DateTime pricebookdate)
        {
            return FindSolutions(filter, pricebookcode, pricebookdate, true);
        }

        /// <summary>
        /// The column name is placed into the SQL text and the unit value is bound. LIMIT 1 is
        /// applied in SQL before the WIZARD check, so the result is null unless that single row is
        /// a WIZARD row.
        /// </summary>
        public static UnitWizardItem FindByUnit(string unit, string field, string pricebookcode, DateTime pricebookdate)
        {
            var query = "SELECT * FROM UnitWizardItem WHERE  Enabled_for_APP=1 AND "+field+" = ? LIMIT 1";
            return App.WizardDatabase(FormatName(pricebookcode, pricebookdate)).Connection.Query<UnitWizardItem>(query, unit, pricebookcode, pricebookdate).FindAll(x => x.Unit_Type.Equals("WIZARD")).FirstOrDefault();
        }


        /// <summary>
        /// Returns every enabled row of the given Unit_Type, unsorted and without the WIZARD check.
        /// </summary>
        public static List<UnitWizardItem> FindByType(string unittype, string pricebookcode, DateTime pricebookdate)
        {
            var query = "SELECT * FROM UnitWizardItem WHERE  Enabled_for_APP=1 AND Unit_Type = ?";
            return App.WizardDatabase(FormatName(pricebookcode, pricebookdate)).Connection.Query<UnitWizardItem>(query, unittype, pricebookcode, pricebookdate);
        }

        public static UnitWizardItem FindFirstByType(string unittype, string pricebookcode, DateTime pricebookdate)
        {
            return FindByType(unittype, pricebookcode, pricebookdate).FirstOrDefault();
        }
    }


    /// <summary>
    /// Equality and GetHashCode both use Entry alone, so Distinct or a HashSet collapses entries
    /// that share an Entry even when Unit_Type, Text or Line_No differ.
    /// </summary>
    public class UnitWizardItemDistictViewModel: IEquatable<UnitWizardItemDistictViewModel>
    {
        public int Entry { get; set; }
        public string Unit_Type { get; set; }
        public string Text { get; set; }
        public int Line_No { get; set; }
        /// <summary>
        /// Resolves display text on first use through TextValueRepository by Entry, falls back to
        /// the number itself when no text is found, and stores the result in Text so later calls
        /// skip the lookup. A Text that is empty or whitespace triggers the lookup again.
        /// </summary>
        public override string ToString()
        {
            if (String.IsNullOrWhiteSpace(this.Text))
            {
                var text = TextValueRepository.Instance.FindTextByIndex(this.Entry);
                if (text is null)
                {
                    text = this.Entry.ToString();
                }
                this.Text = text;
            }
            return this.Text;
        }
        public bool Equals(UnitWizardItemDistictViewModel? other)
        {
            if (other == null)
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            return this.Entry.Equals(other.Entry);
        }

        public override int GetHashCode()
        {
            return Entry.GetHashCode();
        }
    }

    /// <summary>
    /// The property names match the columns selected by FindSolutions and FindSolutionsByType, so
    /// query results fill these properties by name.
    /// </summary>
    public class UnitWizardItemImplementationViewModel
    {
        public string Solution_code { get; set; }   
        public string unit_code { get; set; }
        public string start_unit_code { get; set; }
        public string base_unit { get; set; }
        public int Line_No { get; set; }
        public string Unit_Type { get; set; }
        public int Last_Base_Question { get; set; }
    }
}
