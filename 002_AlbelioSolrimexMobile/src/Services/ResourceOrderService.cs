/*
 * Reads resource orders from the API, either all of them or those for one service order number
 * appended to the FindBySo route. It also sends a full resource order with a PUT and returns
 * ApiClient.Put's typed result.
 */
using Albelio.Solrimex.Api;
using Albelio.Solrimex.Mobile.Api;

namespace Albelio.Solrimex.Mobile.Services;

public class ResourceOrderService
{
    public static async Task<List<ApiResourceOrderFull>?> All()
    {
        return await ApiClient.GetMultipleAsync<ApiResourceOrderFull>("Api/ResourceOrders");
    }

    public static async Task<List<ApiResourceOrderFull>?> FindBySo(string so)
    {
        return await ApiClient.GetMultipleAsync<ApiResourceOrderFull>("Api/ResourceOrders/FindBySo/" + so);
    }

    public static async Task<ApiResourceOrderFull?> Add(ApiResourceOrderFull resourceOrder)
    {
        return await ApiClient.Put<ApiResourceOrderFull>("Api/ResourceOrders", resourceOrder);
    }
}
