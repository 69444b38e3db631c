/*
 * Links a picture file to a transit and worksheet by line and document type, with fixed service
 * order and location numbers, a creation date, UnitGuid and an IsCopied flag, keyed by
 * InternalKey.
 */
using System;
using Albelio.Solrimex.Api;
using SQLite;

namespace Albelio.Solrimex.Mobile.Models
{
    public class TransitPicture
    {
        [PrimaryKey]
        public string InternalKey { get; set; }
        public string Key { get; set; }
        public int Line { get; set; }
        /// <summary>
        /// Stored beside Line; a Line of 0 alone does not show whether a value was given.
        /// </summary>
        public bool LineSpecified { get; set; }
        public string Worksheet { get; set; }
        public string Transit { get; set; }
        public string Document_Type { get; set; }
        public string File { get; set; }
        public string GuidReference { get; set; }
        public string LocalGuid { get; set; }
        public string ServiceOrderNoFixed { get; set; }
        public string ServiceLocationNoFixed { get; set; }
        public DateTime Creation_Date { get; set; }
        public bool Creation_DateSpecified { get; set; }
        public string UnitGuid { get; set; }
        public bool IsCopied { get; set; }
        public LocalRecordStatus RecordStatus { get; set; }
        public SyncStatus SyncStatus { get; set; }
    }
}
