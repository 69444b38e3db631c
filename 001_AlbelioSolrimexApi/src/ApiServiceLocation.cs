/*
 * Holds a service location's number, description, customer, name, address, post code and a
 * download flag.
 */
namespace Albelio.Solrimex.Api
{
    public class ApiServiceLocation
    {
        public string Key { get; set; }
        public string No { get; set; }
        public string Description { get; set; }
        public string Customer_No { get; set; }
        public string Name { get; set; }
        public string Address { get; set; }
        public string City { get; set; }
        /// <summary>
        /// Joins Address and City with a space and trims the result, so a missing part leaves no
        /// stray blank. A null Address with City "X" gives "X", and both null give an empty string.
        /// </summary>
        public string FullAddress => (Address + " " + City).Trim();
        public string Post_Code { get; set; }
        public bool Download_All_Pictures { get; set; }

    }
}
