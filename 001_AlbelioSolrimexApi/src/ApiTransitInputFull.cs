/*
 * Bundles a transit input with its unit inputs, pictures, a marker and a sensor record. The
 * constructor creates only the empty Pictures list, leaving UnitsInputs, Marker and SenbaseSensor
 * null.
 */
namespace Albelio.Solrimex.Api
{
    using System.Collections.Generic;

    public class ApiTransitInputFull
    {
        public ApiTransitInputFull()
        {
            Pictures = new List<ApiTransitPicture>();
        }

        public ApiTransitInput Transit { get; set; }
        public List<ApiUnitInput> UnitsInputs { get; set; }
        public List<ApiTransitPicture> Pictures { get; set; }
        public ApiMarker Marker { get; set; }
        public ApiSenbaseSensor SenbaseSensor { get; set; }
    }
}
