/*
 * Fetches the non-working entries from the API's NonWorking route through the ApiClient list
 * helper.
 */
using Albelio.Solrimex.Api;
using Albelio.Solrimex.Mobile.Api;

namespace Albelio.Solrimex.Mobile.Services
{
    public class NonWorkingService
    {
        public static async Task<List<ApiNonWorking>?> All()
        {
            return await ApiClient.GetMultipleAsync<ApiNonWorking>("Api/NonWorking");
        }
    }
}
