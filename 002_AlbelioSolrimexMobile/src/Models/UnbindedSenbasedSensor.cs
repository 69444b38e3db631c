/*
 * Stores one Senbased sensor by group, MAC and port with a TransitCode string and sync status, as
 * a SQLite row keyed by InternalKey.
 */
using Albelio.Solrimex.Api;
using SQLite;

namespace Albelio.Solrimex.Mobile.Models
{
    public class UnbindedSenbasedSensor
    {
        [PrimaryKey]
        public string InternalKey { get; set; }
        public string Key { get; set; }
        public string TransitCode { get; set; }
        public string Group { get; set; }
        public string Mac { get; set; }
        public int Port { get; set; }
        public string LocalGuid { get; set; }
        public string GuidReference { get; set; }
        public SyncStatus SyncStatus { get; set; }
    }
}
