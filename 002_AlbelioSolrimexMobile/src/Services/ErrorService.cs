/*
 * Reports an error to the API. The app version is appended to the message, and the user is set to
 * the signed-in name, to "unknown" when that name is null, or left empty when nobody is signed in.
 * The PUT runs on a background task that Add does not wait for.
 */
using Albelio.Solrimex.Api;
using Albelio.Solrimex.Mobile.Api;
using Albelio.Solrimex.MobileMaui;

namespace Albelio.Solrimex.Mobile.Services;

public class ErrorService
{
    public static void Add(string location, string message)
    {
        message += "\nVERSION: " + ServiceSettings.Version;

        var error = new ApiError()
        {
            Location = location,
            Message = message,
            User = ""
        };
        try
        {
            if (App.CurrentAuthenticationResult != null)

            {
                error.User = App.CurrentAuthenticationResult.Name ?? "unknown";
            }
            Task.Run(async () =>
            {
                await ApiClient.Put("Api/Error", error);
            });
        }
        catch
        {
            return;
        }
    }
}
