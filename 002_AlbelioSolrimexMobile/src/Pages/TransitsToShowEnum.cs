/*
 * Transit filters; AllTransits is an alias with the same value as All.
 */
namespace Albelio.Solrimex.Mobile.Pages
{
    public enum TransitsToShowEnum
    {
        All,
        AllTransits = All,
        NotOnPlan,
        Open,
        TransitsNotInWorksheet
    }
}
