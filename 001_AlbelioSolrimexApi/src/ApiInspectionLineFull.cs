/*
 * Groups one inspection line with one picture and one marker.
 */
namespace Albelio.Solrimex.Api
{
    public class ApiInspectionLineFull
    {
        public ApiInspectionLine Inspection { get; set; }
        public ApiTransitPicture Picture { get; set; }
        public ApiMarker Marker { get; set; }
    }
}
