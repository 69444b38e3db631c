/*
 * A single work order reference point, OrderCreated_D, with explicit value 30.
 */
namespace Albelio.Solrimex.Mobile.Pages.Workorders
{
    public enum WorkOrderReferencePointEnum
    {
        OrderCreated_D = 30
    }
}
