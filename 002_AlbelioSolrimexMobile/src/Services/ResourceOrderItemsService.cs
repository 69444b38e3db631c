/*
 * Fetches the resource order items from the API's ResourceOrderItems route through the ApiClient
 * list helper.
 */
using Albelio.Solrimex.Api;
using Albelio.Solrimex.Mobile.Api;

namespace Albelio.Solrimex.Mobile.Services
{
    public class ResourceOrderItemsService
    {
        public static async Task<List<ApiResourceOrderItems>?> All()
        {
            return await ApiClient.GetMultipleAsync<ApiResourceOrderItems>("Api/ResourceOrderItems");
        }
    }
}
