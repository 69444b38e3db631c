/*
 * Fetches the product list from the API's Products route through the ApiClient list helper.
 */
using Albelio.Solrimex.Api;
using Albelio.Solrimex.Mobile.Api;

namespace Albelio.Solrimex.Mobile.Services
{
    public class ProductService
    {
        public static async Task<List<ApiProduct>?> All()
        {
            return await ApiClient.GetMultipleAsync<ApiProduct>("Api/Products");
        }
    }
}
