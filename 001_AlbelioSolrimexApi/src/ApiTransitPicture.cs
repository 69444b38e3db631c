/*
 * Describes one picture file tied to a worksheet line and a transit. It carries a document type,
 * creation date, fixed service order and location numbers, a unit GUID, a copy flag, local sync
 * fields and a public URL.
 */
namespace Albelio.Solrimex.Api
{
    using System;
    using System.IO;

    public class ApiTransitPicture
    {
        public string Key { get; set; }
        public int Line { get; set; }
        public string Worksheet { get; set; }
        public string Transit { get; set; }
        public string Document_Type { get; set; }
        public string File { get; set; }
        public string GuidReference { get; set; }
        public string LocalGuid { get; set; }
        public string ServiceOrderNoFixed { get; set; }
        public string ServiceLocationNoFixed { get; set; }
        public DateTime Creation_Date { get; set; }
        /// <summary>
        /// UnitGuid is a plain string, and nothing here checks it against the LocalGuid of an
        /// ApiUnitInput.
        /// </summary>
        public string UnitGuid { get; set; }
        public bool IsCopied { get; set; }
        public LocalRecordStatus RecordStatus { get; set; }
        public SyncStatus SyncStatus { get; set; }

        public string PublicUrl { get; set; }
    }
}
