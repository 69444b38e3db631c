/*
 * Open or closed state of an item in the location views.
 */
namespace Albelio.Solrimex.Mobile.Views.LocationComponents
{
    public enum ItemState
    {
        Open,
        Close
    }
}
