/*
 * Fetches the wizard dates for surveys from the API's UnitWizardItem/Survey route through the
 * ApiClient list helper.
 */
using Albelio.Solrimex.Api;
using Albelio.Solrimex.Mobile.Api;

namespace Albelio.Solrimex.Mobile.Services
{
    public class UnitWizardItemService
    {
        public static async Task<List<ApiWizardDate>?> Survey()
        {
            return await ApiClient.GetMultipleAsync<ApiWizardDate>("Api/UnitWizardItem/Survey");
        }
    }

}
