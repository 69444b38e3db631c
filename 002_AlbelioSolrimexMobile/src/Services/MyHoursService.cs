/*
 * Fetches the list of hours per day from the API's MyHours route through the ApiClient list
 * helper.
 */
using Albelio.Solrimex.Api;
using Albelio.Solrimex.Mobile.Api;

namespace Albelio.Solrimex.Mobile.Services
{
    public class MyHoursService
    {
        public static async Task<List<ApiHoursPerDay>?> All()
        {
            return await ApiClient.GetMultipleAsync<ApiHoursPerDay>("Api/MyHours");
        }
    }
}
