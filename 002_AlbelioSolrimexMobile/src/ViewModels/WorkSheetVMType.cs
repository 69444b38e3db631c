/*
 * Whether a worksheet view model serves a worksheet or a survey.
 */
namespace Albelio.Solrimex.Mobile.ViewModels
{
    public enum WorkSheetVMType
    {
        Worksheet,
        Survey
    }
}
