/*
 * Fetches the list of inspection categories from the API's InspectionCategories route through the
 * ApiClient list helper.
 */
using Albelio.Solrimex.Api;
using Albelio.Solrimex.Mobile.Api;

namespace Albelio.Solrimex.Mobile.Services
{
    public class InspectionCategoriesService
    {
        public static async Task<List<ApiInspectionCategory>> All()
        {
            return await ApiClient.GetMultipleAsync<ApiInspectionCategory>("Api/InspectionCategories");
        }
    }
}
