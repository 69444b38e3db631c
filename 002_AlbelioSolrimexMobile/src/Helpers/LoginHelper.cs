/*
 * Persists the authentication result as ApiAuthenticationResult.json in the app data directory and
 * reads it back. Save overwrites the file each time and leaves out null properties. Load returns
 * null when the file is missing, blank, or deserializes to null.
 */
using System.Collections.Generic;
using Albelio.Solrimex.Api;
using Newtonsoft.Json;
using System.IO;

namespace Albelio.Solrimex.Mobile.Helpers
{
    public class LoginHelper
    {
        public static void Save(ApiAuthenticationResult result)
        {
            var filePath = Path.Combine(Microsoft.Maui.Storage.FileSystem.AppDataDirectory, "ApiAuthenticationResult.json");
            var settings = new JsonSerializerSettings()
            {
                NullValueHandling = NullValueHandling.Ignore,
                MissingMemberHandling = MissingMemberHandling.Ignore,
                Formatting = Formatting.None,
                DateFormatHandling = DateFormatHandling.IsoDateFormat,
                Converters = new List<JsonConverter>() { new DecimalConverter() }
            };
            var content = JsonConvert.SerializeObject(result, settings);
            File.WriteAllText(filePath, content);
        }

        public static ApiAuthenticationResult Load()
        {
            var filePath = Path.Combine(Microsoft.Maui.Storage.FileSystem.AppDataDirectory, "ApiAuthenticationResult.json");
            if (File.Exists(filePath))
            {
                var json = File.ReadAllText(filePath);
                if (!string.IsNullOrWhiteSpace(json))
                {
                    var result = JsonConvert.DeserializeAnonymousType(json, new ApiAuthenticationResult());
                    if (result != null) { return result; }
                }
            }
            return null;
        }
    }
}
