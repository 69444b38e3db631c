/*
 * Queries service orders from the API in their flat form: all of them, those for one service
 * location, or those matching search text. It can also load one full order by number, and it marks
 * an order inactive through a work-order route.
 */
using Albelio.Solrimex.Api;
using Albelio.Solrimex.Mobile.Api;
using System.Net.Http.Json;

namespace Albelio.Solrimex.Mobile.Services
{
    public class ServiceOrderService
    {
        public static async Task<List<ApiServiceOrder>?> FindFlatBySl(string sl)
        {
            return await ApiClient.GetMultipleAsync<ApiServiceOrder>($"Api/ServiceOrders/FindFlatBySL/" + sl);
        }

        public static async Task<bool> SetInactive(string so)
        {
            var response = await ApiClient.Instance.PostAsJsonAsync("Api/WorkOrders/SetServiceOrderInactive/" + so, new { }); // new empty object so request is from type POST
            // After the response arrives, SetInactive waits another 500 ms before reporting the
            // status, so callers resume only after that pause.
            await Task.Delay(500);
            return response.IsSuccessStatusCode;
        }

        public static async Task<List<ApiServiceOrder>?> Flat()
        {
            return await ApiClient.GetMultipleAsync<ApiServiceOrder>("Api/ServiceOrders/Flat");
        }

        public static async Task<List<ApiServiceOrder>?> FlatSearch(string search)
        {
            return await ApiClient.GetMultipleAsync<ApiServiceOrder>("Api/ServiceOrders/FlatSearch/" + search);
        }

        public static async Task<ApiServiceOrderFull?> FullByNo(string no)
        {
            return await ApiClient.GetSingleAsync<ApiServiceOrderFull>("Api/ServiceOrders/Full/" + no);
        }
    }
}
