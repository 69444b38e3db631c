/*
 * Sends a declaration to the API with a PUT through ApiClient and returns the declaration read
 * back from the JSON response, or null when the status code is not a success.
 */
using Albelio.Solrimex.Api;
using Albelio.Solrimex.Mobile.Api;
using System.Net.Http.Json;

namespace Albelio.Solrimex.Mobile.Services
{
    public class DeclarationService
    {
        public static async Task<ApiDeclaration?> Add(ApiDeclaration declaration)
        {
            var response = await ApiClient.Put("Api/Declaration", declaration);
            ApiDeclaration? result = null;
            if (response.IsSuccessStatusCode)
            {
                result = await response.Content.ReadFromJsonAsync<ApiDeclaration>();
            }
            return result;
        }
    }
}
