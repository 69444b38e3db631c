/*
 * Fetches the option records from the API's Options route through the ApiClient list helper.
 */
using Albelio.Solrimex.Api;
using Albelio.Solrimex.Mobile.Api;

namespace Albelio.Solrimex.Mobile.Services
{
    public class OptionsService
    {
        public static async Task<List<ApiOption>?> All()
        {
            return await ApiClient.GetMultipleAsync<ApiOption>("Api/Options");
        }
    }
}
