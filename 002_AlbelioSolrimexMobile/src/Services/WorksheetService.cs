/*
 * Uploads an ApiFSWorkSheetFull to the API's Worksheets route with a PUT and returns
 * ApiClient.Put's typed result.
 */
using Albelio.Solrimex.Api;
using Albelio.Solrimex.Mobile.Api;

namespace Albelio.Solrimex.Mobile.Services
{
    public class WorksheetService
    {
        public static async Task<ApiFSWorkSheetFull?> Add(ApiFSWorkSheetFull worksheet)
        {
            return await ApiClient.Put<ApiFSWorkSheetFull>("Api/Worksheets", worksheet);
        }
    }
}
