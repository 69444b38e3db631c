/*
 * Reads all PoC records from the API and posts an updated list back; Update returns the list it
 * was given, not the reply to the post.
 */
using Albelio.Solrimex.Api;
using Albelio.Solrimex.Mobile.Api;

namespace Albelio.Solrimex.Mobile.Services
{
    public class PocService
    {
        public static async Task<List<ApiG3PoC>?> All()
        {
            return await ApiClient.GetMultipleAsync<ApiG3PoC>("Api/PoC");
        }

        public static async Task<List<ApiG3PoC>?> Update(List<ApiG3PoC> pocs)
        {
            await ApiClient.Post<ApiG3PoC>("Api/Poc", pocs);
            return pocs;
        }
    }
}
