/*
 * Fetches unit pricebook entries by putting the book and date, as passed, into the FindByPricebook
 * route as path segments.
 */
using Albelio.Solrimex.Api;
using Albelio.Solrimex.Mobile.Api;

namespace Albelio.Solrimex.Mobile.Services
{
    public class UnitPricebookService
    {
        public static async Task<List<ApiUnitPricebook>?> FindByPricebook(string book, string date)
        {
            return await ApiClient.GetMultipleAsync<ApiUnitPricebook>($"Api/UnitPriceBooks/FindByPricebook/{book}/{date}");

        }
    }
}
