/*
 * Keeps one inspection entry for a transit as a SQLite row keyed by InternalKey, with execution
 * status, category, resource, comment, date and a picture line and file.
 */
using System;
using Albelio.Solrimex.Api;
using SQLite;

namespace Albelio.Solrimex.Mobile.Models
{
    public class InspectionLine
    {
        [PrimaryKey]
        public string InternalKey { get; set; }
        public string SL { get; set; }
        public string Key { get; set; }
        /// <summary>
        /// No and Transit_Picture_Line are ints, so each reads 0 until it is assigned.
        /// </summary>
        public int No { get; set; }
        public string Transit_Code { get; set; }
        public string Reference { get; set; }
        public string Execution_Status { get; set; }
        public string Inspection_Category { get; set; }
        public string Comment { get; set; }
        public int Transit_Picture_Line { get; set; }
        public string Resource { get; set; }
        public DateTime Inspection_Date_Fixed { get; set; }
        public string Transit_Picture_File { get; set; }
        public string LocalGuid { get; set; }
        public string GuidReference { get; set; }
        public SyncStatus SyncStatus { get; set; }
    }
}
