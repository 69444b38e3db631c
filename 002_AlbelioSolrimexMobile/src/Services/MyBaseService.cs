/*
 * Loads base data from the API. With no service order it issues a GET; otherwise it sends a POST
 * with no body, and the query string carries so and, when one is given, wo.
 */
using Albelio.Solrimex.Api;
using Albelio.Solrimex.Mobile.Api;

namespace Albelio.Solrimex.Mobile.Services
{
    public class MyBaseService
    {
        public static async Task<ApiMyBaseData?> My(string? sostring, string? wostring)
        {
            ApiMyBaseData? myData = null;
            if(string.IsNullOrWhiteSpace(sostring))
            {
                myData = await ApiClient.GetSingleAsync<ApiMyBaseData>("Api/MyBaseData");
            }
            else
            {
                // For example, so 'A1' and wo 'W2' give 'Api/MyBaseData?so=A1&wo=W2'; when wo is
                // blank, the &wo part is left off.
                myData = await ApiClient.Post<ApiMyBaseData>("Api/MyBaseData" +
                    (string.IsNullOrWhiteSpace(sostring) ? "": "?so=" + sostring) +
                    (string.IsNullOrWhiteSpace(wostring) ? "" : "&wo=" + wostring)
                    , null);
            }
            

            return myData;
        }
    }
}
