/*
 * Holds a guest's contact details: company, name, telephone and e-mail address.
 */
namespace Albelio.Solrimex.Api
{
    public class ApiGuest
    {
        public string Company { get; set; }

        public string UserName { get; set; }

        public string Telephone { get; set; }

        public string EmailAddress { get; set; }
    }
}
