/*
 * Which kind of transits a worksheet holds: construction or marker.
 */
namespace Albelio.Solrimex.Mobile
{
    public enum TransitsOnWorksheetType
    {
        Construction,
        Marker
    }
}
