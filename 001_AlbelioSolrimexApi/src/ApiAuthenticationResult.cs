/*
 * Holds a token, name, resource number, phone and login mode next to a set of independent boolean
 * flags. All members are plain auto-properties with no logic.
 */
namespace Albelio.Solrimex.Api
{
    public class ApiAuthenticationResult
    {
        public string Token { get; set; }

        public string Name { get; set; }

        public string ResourceNo { get; set; }

        public LoginMode LoginMode { get; set; }

        public string Phone { get; set; }

        /// <summary>
        /// Each boolean flag is false when the object is built and no value is assigned.
        /// </summary>
        public bool Construction { get; set; }

        public bool ResourceOrder { get; set; }

        public bool Survey { get; set; }

        public bool Inspection { get; set; }

        public bool IsGuest { get; set; }

        public bool SenBased { get; set; }

        public bool Tools { get; set; }

        public bool Markers { get; set; }

        public bool PoC { get; set; }

        public bool Expenses { get; set; }

        public bool Agenda { get; set; }
    }
}
