/*
 * Fetches the user accounts from the API's UserAccounts route and returns the list, or null,
 * exactly as the helper gives it.
 */
using Albelio.Solrimex.Api;
using Albelio.Solrimex.Mobile.Api;

namespace Albelio.Solrimex.Mobile.Services
{
    public class UserAccountService
    {
        public static async Task<List<ApiUserAccount>?> All()
        {
            var userAccounts = await ApiClient.GetMultipleAsync<ApiUserAccount>("Api/UserAccounts");
            return userAccounts;
        }
    }
}
