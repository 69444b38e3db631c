/*
 * Fetches the available languages from the API's Languages route through the ApiClient list
 * helper.
 */
using Albelio.Solrimex.Api;
using Albelio.Solrimex.Mobile.Api;

namespace Albelio.Solrimex.Mobile.Services
{
    public class LanguageService
    {
        public static async Task<List<ApiLanguage>> All()
        {
            return await ApiClient.GetMultipleAsync<ApiLanguage>("Api/Languages");
        }
    }
}
