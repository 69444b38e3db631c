/*
 * What a transit page shows: everything, only inspection, or only units.
 */
namespace Albelio.Solrimex.Mobile.Pages
{
    public enum TransitPageViewType
    {
        Full,
        OnlyInspection,
        OnlyUnits
    }
}
