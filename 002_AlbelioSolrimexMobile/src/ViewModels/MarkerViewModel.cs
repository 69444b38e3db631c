/*
 * Adds a colour string and a MarkerShape to Marker for display.
 */
using Albelio.Solrimex.Mobile.Models;

namespace Albelio.Solrimex.Mobile.ViewModels
{
    public class MarkerViewModel : Marker
    {
        public string Color { get; set; }
        public MarkerShape MarkerShape { get; set; }
    }
}
