/*
 * Fetches all work orders and returns them sorted by Starting_Date_Time in ascending order; a null
 * reply stays null.
 */
using Albelio.Solrimex.Api;
using Albelio.Solrimex.Mobile.Api;

namespace Albelio.Solrimex.Mobile.Services;

public class WorkOrdersService
{
    public static async Task<List<ApiWorkOrder>?> All()
    {
        var list = await ApiClient.GetMultipleAsync<ApiWorkOrder>("Api/WorkOrders");
        return list?.OrderBy(x => x.Starting_Date_Time).ToList();
    }
}
