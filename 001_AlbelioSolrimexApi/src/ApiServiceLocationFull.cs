/*
 * Bundles a service location with its wizard dates, transit indications, extra logbook fields,
 * full transit definitions and location component tree. Every list starts null.
 */
namespace Albelio.Solrimex.Api
{
    using System.Collections.Generic;

    public class ApiServiceLocationFull
    {
        public ApiServiceLocation ServiceLocation { get; set; }
        public List<ApiWizardDate> WizardDates { get; set; }
        public List<ApiTransitIndication> TransitIndications { get; set; }
        public List<ApiExtraFieldsLogbook> ExtraFieldsLogbook { get; set; }
        public List<ApiTransitDefFull> Transits { get; set; }
        public List<ApiLocationComponent> LocationComponents { get; set; }
    }

}
