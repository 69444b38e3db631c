/*
 * Records the user, the location and the message of one error entry.
 */
namespace Albelio.Solrimex.Api
{
    public class ApiError
    {
        public string User { get; set; }
        public string Location { get; set; }
        public string Message { get; set; }
    }
}
