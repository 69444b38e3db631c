/*
 * Groups a username, a password and an integer language code into one settable object.
 */
namespace Albelio.Solrimex.Api
{
    public class ApiAuthenticate
    {
        public string Username { get; set; }

        public string Password { get; set; }

        public int Language { get; set; }
    }
}
