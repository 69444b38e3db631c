/*
 * Carries inspection data as strings only: dimensions, number, room, transit code, service
 * location and order ids, an action and a memo.
 */
namespace Albelio.Solrimex.Api
{
    public class InspectionApiModel
    {
        public string Dimensions { get; set; }
        public string Number { get; set; }
        public string Room { get; set; }
        public string TransitCode { get; set; }
        public string ServiceLocationId { get; set; }
        public string ServiceOrderId { get; set; }

        public string Action { get; set; }

        public string Memo { get; set; }
    }
}
