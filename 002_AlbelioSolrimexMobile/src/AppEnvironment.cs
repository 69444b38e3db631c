/*
 * Lists the app's environments; the eight members take default values 0 through 7.
 */
namespace Albelio.Solrimex.Mobile
{
    public enum AppEnvironment
    {
        Contruction,
        Survey,
        Inspection,
        ResourceOrder,
        Markers,
        Declarations,
        PoC,
        WorkOrders
    }
}
