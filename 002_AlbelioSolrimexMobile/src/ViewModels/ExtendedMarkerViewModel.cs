/*
 * Adds image, floor, room, reference and a transit status to MarkerViewModel; ReadableState is
 * worked out on each read by passing TransitStatus to TextHelper.ParseTransitStatus, so it always
 * reflects the current status.
 */
using Albelio.Solrimex.Api;
using Albelio.Solrimex.Mobile.Helpers;
using Albelio.Solrimex.Mobile.Services;

namespace Albelio.Solrimex.Mobile.ViewModels
{
    public class ExtendedMarkerViewModel : MarkerViewModel
    {
        public string Image { get; set; }
        public string Floor { get; set; }
        public string Room { get; set; }
        public string Reference { get; set; }
        public TransitStatus TransitStatus { get; set; }

        public string ReadableState
        {
            get
            {
                return Helpers.TextHelper.ParseTransitStatus(TransitStatus);
            }
        }
    }
}
