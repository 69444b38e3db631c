/*
 * Fetches the transit definitions for a code by appending the code to the FindDefByCode route.
 */
using Albelio.Solrimex.Api;
using Albelio.Solrimex.Mobile.Api;

namespace Albelio.Solrimex.Mobile.Services;

public class TransitService
{
    public static async Task<List<ApiTransitDefFull>?> FindDefByCode(string code)
    {
        return await ApiClient.GetMultipleAsync<ApiTransitDefFull>("Api/Transit/FindDefByCode/" + code);
    }
}
