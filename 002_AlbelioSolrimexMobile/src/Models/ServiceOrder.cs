/*
 * Holds one service order as a SQLite row keyed by InternalKey. It carries customer, contact,
 * address, order kind and type, price book code and index date, and the service location number.
 * ZipCodeAndCity is computed on read, while the Senbased fields and IsManualAdded are plain stored
 * values.
 */
using SQLite;

namespace Albelio.Solrimex.Mobile.Models
{
    public class ServiceOrder
    {
        [PrimaryKey]
        public string InternalKey { get; set; }
        public string Key { get; set; }
        public string No { get; set; }
        public string Description { get; set; }
        public string Address { get; set; }
        public string City { get; set; }
        public string Post_Code { get; set; }
        public string Customer_Name { get; set; }
        public string Contact_Name { get; set; }
        public string Phone_No { get; set; }
        public string Order_Kind { get; set; }
        public bool Is_Fully_Certified { get; set; }
        public string Service_Location_No { get; set; }

        /// <summary>
        /// Not stored: joins Post_Code and City with one space each time it is read, treating a
        /// null part as empty, so City "Town" alone yields " Town".
        /// </summary>
        [Ignore]
        public string ZipCodeAndCity
        {
            get
            {
                return Post_Code + " " + City;
            }
        }

        public string LocalGuid { get; set; }
        public string GuidReference { get; set; }
        public string Price_Book_Code { get; set; }
        public bool IsSenbased { get; set; }
        public string SenbasedGroup { get; set; }
        public System.DateTime Price_Book_Index_Date { get; set; }
        public bool IsManualAdded { get; set; }
        public string Order_type { get; set; }
    }
}
