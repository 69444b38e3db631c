/*
 * Adds an Amount to ApiResourceOrderItems, plus two display hints that use the same test: more
 * than one UOM gives brown "#bf7f3f" underlined text, while null, empty or single-entry UOMs give
 * black, undecorated text.
 */
using Albelio.Solrimex.Api;

namespace Albelio.Solrimex.Mobile.ViewModels
{
    public class ResourceOrderItemViewModel : ApiResourceOrderItems
    {
        public decimal Amount { get; set; }

        public string UOMColor
        {
            get
            {
                if (UOMs != null && UOMs.Count > 1)
                {
                    return "#bf7f3f";
                }

                return "#000";
            }
        }

        public string UOMDecoraction
        {
            get
            {
                if (UOMs != null && UOMs.Count > 1)
                {
                    return "Underline";
                }

                return "None";
            }
        }
    }
}
