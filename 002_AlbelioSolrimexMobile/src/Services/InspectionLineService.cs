/*
 * Uploads a full inspection line with a PUT and returns the server's JSON reply read into the same
 * type, or null on a non-success status.
 */
using Albelio.Solrimex.Api;
using Albelio.Solrimex.Mobile.Api;
using System.Net.Http.Json;

namespace Albelio.Solrimex.Mobile.Services;

public class InspectionLineService
{
    public static async Task<ApiInspectionLineFull?> Add(ApiInspectionLineFull inspectionLine)
    {
        ApiInspectionLineFull? result = null;

        var response = await ApiClient.Put("Api/InspectionLine", inspectionLine);

        if (response.IsSuccessStatusCode)
        {
            result = await response.Content.ReadFromJsonAsync<ApiInspectionLineFull>();
        }

        return result;
    }
}
