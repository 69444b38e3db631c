/*
 * Places a marker at integer X and Y positions for the plan in Plan_Id and a TransitCode, as a
 * SQLite row keyed by InternalKey.
 */
using System;
using Albelio.Solrimex.Api;
using SQLite;

namespace Albelio.Solrimex.Mobile.Models
{
    public class Marker
    {
        [PrimaryKey]
        public string InternalKey { get; set; }
        public string LocalGuid { get; set; }
        public string GuidReference { get; set; }
        public LocalRecordStatus RecordStatus { get; set; }
        public SyncStatus SyncStatus { get; set; }
        public DateTime Modified { get; set; }
        /// <summary>
        /// Id is an ordinary column here; only InternalKey is the primary key, so two rows may
        /// share an Id.
        /// </summary>
        public int Id { get; set; }
        public int XPosition { get; set; }
        public int YPosition { get; set; }
        public string TransitCode { get; set; }
        public MarkerState MarkerState { get; set; }
        public int RevisedTo_Id { get; set; }
        public int Plan_Id { get; set; }
    }
}
