/*
 * Stores a service location with its customer number, name, address and full address text as a
 * SQLite row keyed by InternalKey.
 */
using SQLite;

namespace Albelio.Solrimex.Mobile.Models
{
    public class ServiceLocation
    {
        [PrimaryKey]
        public string InternalKey { get; set; }
        public string Key { get; set; }
        public string No { get; set; }
        public string Description { get; set; }
        public string Customer_No { get; set; }
        public string Name { get; set; }
        public string Address { get; set; }
        public string City { get; set; }
        public string Post_Code { get; set; }
        public string FullAddress { get; set; }
        public string LocalGuid { get; set; }
        public string GuidReference { get; set; }
        /// <summary>
        /// Not a column, so it is rebuilt on every read: Post_Code "1000" and City "Town" give
        /// "1000 Town", and a null Post_Code gives " Town".
        /// </summary>
        [Ignore]
        public string ZipCodeAndCity { get { return Post_Code + " " + City; } }
        public bool ManuelAdded { get; set; }
    }
}
