/*
 * Kinds of resource order, with explicit values 0 to 2 fixing each member.
 */
namespace Albelio.Solrimex.Mobile.Views.ResourceOrder
{
    public enum ResourceOrderType
    {
        VehicleStock = 0,
        Project = 1,
        VehicleStockProjectUnknown = 2
    }
}
