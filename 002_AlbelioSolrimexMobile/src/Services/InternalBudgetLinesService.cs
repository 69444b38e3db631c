/*
 * Fetches internal budget lines from the API. My reads the default list, and ByPricebook puts the
 * pricebook code and date, as passed, into the FindByPricebook route as path segments.
 */
using Albelio.Solrimex.Api;
using Albelio.Solrimex.Mobile.Api;

namespace Albelio.Solrimex.Mobile.Services
{
    public class InternalBudgetLinesService
    {
        public static async Task<List<ApiInternalBudgetLine>?> My()
        {
            return await ApiClient.GetMultipleAsync<ApiInternalBudgetLine>("Api/InternalBudgetLines");
        }

        public static async Task<List<ApiInternalBudgetLine>?> ByPricebook(string code, string date)
        {
            return await ApiClient.GetMultipleAsync<ApiInternalBudgetLine>($"Api/InternalBudgetLines/FindByPricebook/{code}/{date}");
        }

    }
}
