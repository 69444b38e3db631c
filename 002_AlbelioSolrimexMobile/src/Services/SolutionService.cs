/*
 * Fetches solutions, their descriptions and their text values from the API as lists, and reads the
 * solutions' last-modified time as a DateTime.
 */
using Albelio.Solrimex.Api;
using Albelio.Solrimex.Mobile.Api;

namespace Albelio.Solrimex.Mobile.Services
{
    public class SolutionService
    {
        public static async Task<List<ApiSolution>?> AllSolutions()
        {
            return await ApiClient.GetMultipleAsync<ApiSolution>("Api/Solutions");

        }

        public static async Task<DateTime> LastModified()
        {
            // The server string is parsed with DateTime.Parse under the current culture. A null
            // reply falls back to DateTime.MinValue, which is formatted and parsed back, and an
            // unparseable string throws a FormatException.
            return DateTime.Parse(await ApiClient.GetSingleAsync<string>("Api/Solutions/LastModified") ?? DateTime.MinValue.ToString());
        }

        public static async Task<List<ApiSolutionDescriptions>?> AllDescriptions()
        {
            return await ApiClient.GetMultipleAsync<ApiSolutionDescriptions>("Api/Solutions/Descriptions");

        }

        public static async Task<List<ApiSolutionTextValues>?> AllTextValues()
        {
            return await ApiClient.GetMultipleAsync<ApiSolutionTextValues>("Api/Solutions/TextValues");

        }
    }
}
