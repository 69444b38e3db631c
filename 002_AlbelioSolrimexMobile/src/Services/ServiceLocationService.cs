/*
 * Looks up service locations by appending the given parameter to an API route. Find returns a list
 * of matches, FindByTransit returns one location for a transit value, and Full returns one
 * location as its full detail type.
 */
using Albelio.Solrimex.Api;
using Albelio.Solrimex.Mobile.Api;

namespace Albelio.Solrimex.Mobile.Services;

public class ServiceLocationService
{
    public static async Task<List<ApiServiceLocation>?> Find(string param)
    {
        return await ApiClient.GetMultipleAsync<ApiServiceLocation>("Api/ServiceLocation/find/" + param);
    }

    public static async Task<ApiServiceLocation?> FindByTransit(string param)
    {
        return await ApiClient.GetSingleAsync<ApiServiceLocation>("Api/ServiceLocation/Transit/" + param);
    }

    public static async Task<ApiServiceLocationFull?> Full(string param)
    {
        return await ApiClient.GetSingleAsync<ApiServiceLocationFull>("Api/ServiceLocation/Full/" + param);
    }
}
