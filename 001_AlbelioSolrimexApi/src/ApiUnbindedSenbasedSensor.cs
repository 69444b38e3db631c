/*
 * Describes a sensor by group, MAC and port, with keys, a transit code, local and reference GUID
 * strings and a sync state.
 */
namespace Albelio.Solrimex.Api
{
    public class ApiUnbindedSenbasedSensor
    {
        public string InternalKey { get; set; }

        public string Key { get; set; }

        public string TransitCode { get; set; }

        public string Group { get; set; }

        public string Mac { get; set; }

        public int Port { get; set; }

        public string LocalGuid { get; set; }

        public string GuidReference { get; set; }

        /// <summary>
        /// Left unset, this reads as Unchanged, the enum's zero value.
        /// </summary>
        public SyncStatus SyncStatus { get; set; }
    }
}
