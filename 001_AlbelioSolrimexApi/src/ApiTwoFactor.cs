/*
 * Pairs a token with a pin code, both kept as strings.
 */
namespace Albelio.Solrimex.Api
{
    public class ApiTwoFactor
    {
        public string Token { get; set; }

        public string Pincode { get; set; }
    }
}
