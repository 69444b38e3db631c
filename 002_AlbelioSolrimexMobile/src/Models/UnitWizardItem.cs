/*
 * A sqlite-net table row keyed by InternalKey. It holds unit and solution codes, an app-enabled
 * flag, a base unit, category numbers and ten numbered question and answer pairs stored as fixed
 * integer columns.
 */
using Albelio.Solrimex.Api;
using SQLite;

namespace Albelio.Solrimex.Mobile.Models
{
    public class UnitWizardItem
    {
        /// <summary>
        /// InternalKey is the local primary key, and Key is stored separately with no constraint.
        /// </summary>
        [PrimaryKey]
        public string InternalKey { get; set; }
        public string Key { get; set; }
        public int Line_no { get; set; }
        public string Unit_Type { get; set; }
        public string unit_code { get; set; }
        public string start_unit_code { get; set; }
        public bool Enabled_for_APP { get; set; }
        public string base_unit { get; set; }
        /// <summary>
        /// Last_Base_Question is a plain integer with no link enforced to the numbered question
        /// columns.
        /// </summary>
        public int Last_Base_Question { get; set; }
        public string Solution_code { get; set; }
        public int Fire_retardancy_factor { get; set; }
        public int Contruction_Category { get; set; }
        public int Constuction_Part { get; set; }
        /// <summary>
        /// Each pair is two int columns, so supporting an eleventh pair needs new properties and
        /// matching table columns.
        /// </summary>
        public int Question_1 { get; set; }
        public int Answer_1 { get; set; }
        public int Question_2 { get; set; }
        public int Answer_2 { get; set; }
        public int Question_3 { get; set; }
        public int Answer_3 { get; set; }
        public int Question_4 { get; set; }
        public int Answer_4 { get; set; }
        public int Question_5 { get; set; }
        public int Answer_5 { get; set; }
        public int Question_6 { get; set; }
        public int Answer_6 { get; set; }
        public int Question_7 { get; set; }
        public int Answer_7 { get; set; }
        public int Question_8 { get; set; }
        public int Answer_8 { get; set; }
        public int Question_9 { get; set; }
        public int Answer_9 { get; set; }
        public int Question_10 { get; set; }
        public int Answer_10 { get; set; }
    }
}
