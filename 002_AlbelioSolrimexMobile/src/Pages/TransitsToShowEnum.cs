namespace Albelio.Solrimex.Mobile.Pages
{
    public enum TransitsToShowEnum
    {
        All,
        AllTransits,
        NotOnPlan,
        Open,
        TransitsNotInWorksheet
    }
}
