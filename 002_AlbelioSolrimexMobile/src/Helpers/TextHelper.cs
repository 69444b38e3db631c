/*
 * Maps each TransitStatus value to a display label (Dutch, except Blank) for the mobile UI, with
 * one case per status and a fallback for anything unlisted.
 */
using Albelio.Solrimex.Api;

namespace Albelio.Solrimex.Mobile.Helpers
{
    public class TextHelper
    {
        public static string ParseTransitStatus(TransitStatus status)
        {
            switch (status)
            {
                case TransitStatus.Cancelled: return "Geannuleerd";
                case TransitStatus.NegativeInspection: return "Negative inspectie";
                case TransitStatus.Ready: return "Gereed";
                case TransitStatus.NotReady: return "Niet gereed";
                case TransitStatus.Blank: return "Blank";
                case TransitStatus.PositiveInspection: return "Positieve inspectie";
                case TransitStatus.New: return "Nieuw";
                case TransitStatus.ToInspect: return "Te inspecteren";
                // Any status not listed, including an integer cast to TransitStatus, yields an
                // empty label.
                default: return "";
            }
        }
    }
}
