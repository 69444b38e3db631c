/*
 * Bundles lists of work orders, full service orders and wizard dates with a last app version
 * string.
 */
namespace Albelio.Solrimex.Api
{
    using System.Collections.Generic;

    public class ApiMyBaseData
    {
        public List<ApiWorkOrder> WorkOrders { get; set; }
        public List<ApiServiceOrderFull> ServiceOrders { get; set; }
        public List<ApiWizardDate> WizardDates { get; set; }
        public string LastAppVersion { get; set; }
    }
}
