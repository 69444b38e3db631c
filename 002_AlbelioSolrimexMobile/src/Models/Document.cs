/*
 * Holds one document record as a SQLite row keyed by InternalKey; its two dates read
 * DateTime.MinValue until they are set.
 */
using System;
using SQLite;

namespace Albelio.Solrimex.Mobile.Models
{
    public class Document
    {
        [PrimaryKey]
        public string InternalKey { get; set; }
        public string Key { get; set; }
        public string No { get; set; }
        public DateTime Creation_Date { get; set; }
        public string File { get; set; }
        public DateTime Modified { get; set; }
        public string DocumentLinkRecordID { get; set; }
        public string GuidReference { get; set; }
        public string Document_Type { get; set; }
    }
}
