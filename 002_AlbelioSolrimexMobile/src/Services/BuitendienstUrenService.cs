/*
 * Fetches the ApiUrenBuitendienst records that the "Api/UrenBuitendienst" endpoint returns, in one
 * awaited ApiClient.GetMultipleAsync call, and returns them as a list without keeping any state.
 */
using Albelio.Solrimex.Api;
using Albelio.Solrimex.Mobile.Api;
using Albelio.Solrimex.Mobile.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Albelio.Solrimex.Mobile.Services
{
    public class BuitendienstUrenService
    {
        public static async Task<List<ApiUrenBuitendienst>> All()
        {
            return await ApiClient.GetMultipleAsync<ApiUrenBuitendienst>("Api/UrenBuitendienst");
        }        
    }
}
