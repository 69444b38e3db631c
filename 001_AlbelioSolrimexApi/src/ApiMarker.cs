/*
 * Places a marker at integer X and Y positions on a plan and ties it to a transit code. It also
 * carries a state, a revision link and local sync fields.
 */
namespace Albelio.Solrimex.Api
{
    using System;

    public class ApiMarker
    {
        public int Id { get; set; }

        public int XPosition { get; set; }

        public int YPosition { get; set; }

        public string TransitCode { get; set; }

        public MarkerState MarkerState { get; set; }

        /// <summary>
        /// This holds the Id of another marker, and it stays 0 when unset.
        /// </summary>
        public int RevisedTo_Id { get; set; }

        public int Plan_Id { get; set; }
        public LocalRecordStatus RecordStatus { get; set; }
        public SyncStatus SyncStatus { get; set; }

        public string LocalGuid { get; set; }

        public string GuidReference { get; set; }
  
        public DateTime Modified { get; set; }
    }
}
