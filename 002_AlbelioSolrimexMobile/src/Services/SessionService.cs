/*
 * Handles session calls to the API. Login posts the username, password and language id and returns
 * the authentication result. My reads the current session's result. ForgotPassword posts only the
 * username and returns the server's boolean answer.
 */
using Albelio.Solrimex.Api;
using Albelio.Solrimex.Mobile.Api;
using Albelio.Solrimex.Mobile.Services;
using System.Net.Http.Json;

namespace Albelio.Solrimex.Mobile.Services
{
    public class SessionService
    {
        public static async Task<ApiAuthenticationResult?> Login(string username, string password, int language)
        {
            var auth = new ApiAuthenticate()
            {
                Password = password,
                Username = username,
                Language = language
            };

            return await ApiClient.Post<ApiAuthenticationResult>("Api/Session/Login", auth);
        }

        public static async Task<ApiAuthenticationResult?> My()
        {
            try
            {
                return await ApiClient.GetSingleAsync<ApiAuthenticationResult>("Api/Session/My");
            }
            catch
            {
                // Any exception from the request or from deserialization becomes null, so a failed
                // call and a missing session look the same to callers.
                return null;
            }
        }

        public static async Task<bool> ForgotPassword(string username)
        {
            var auth = new ApiAuthenticate()
            {
                Username = username
            };

            var response = await ApiClient.Post("api/Session/ForgotPassword", auth);
            // A non-success status leaves the answer false, so only a successful reply can report
            // true.
            bool result = false;
            if (response.IsSuccessStatusCode)
            {
                result = await response.Content.ReadFromJsonAsync<bool>();
            }
            return result;
        }

    }
}
