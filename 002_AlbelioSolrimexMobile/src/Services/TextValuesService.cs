/*
 * Fetches the text values from the API's TextValues route through the ApiClient list helper.
 */
using Albelio.Solrimex.Api;
using Albelio.Solrimex.Mobile.Api;

namespace Albelio.Solrimex.Mobile.Services
{
    public class TextValuesService
    {
        public static async Task<List<ApiG3TextValue>?> All()
        {
            return await ApiClient.GetMultipleAsync<ApiG3TextValue>("Api/TextValues");
        }
    }
}
