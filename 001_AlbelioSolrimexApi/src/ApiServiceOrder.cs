/*
 * Holds a service order header: address and contacts, service location number, order kind and
 * type, price book code and index date, schedule dates, staff names, expected hours and a
 * certification flag.
 */
namespace Albelio.Solrimex.Api
{
    using System;
    public class ApiServiceOrder
    {
        public string Key { get; set; }
        public string No { get; set; }

        public string Description { get; set; }
        public string Address { get; set; }
        public string City { get; set; }
        /// <summary>
        /// Built the same way as in ApiServiceLocation: Address and City are joined by a space and
        /// then trimmed. Address "Main 1" with no City gives "Main 1".
        /// </summary>
        public string FullAddress => (Address + " " + City).Trim();
        public string Post_Code { get; set; }
        public string Customer_Name { get; set; }
        public string Contact_Name { get; set; }
        public string Phone_No { get; set; }
        public string Service_Location_No { get; set; }
        public string Order_Kind { get; set; }


        public string Price_Book_Code { get; set;  }
        public bool IsSenbased { get; set; }
        public string SenbasedGroup { get; set; }
        public DateTime Price_Book_Index_Date { get; set; }


        /// <summary>
        /// Modified_on and Modified_on_Time, like Starting_Date and Starting_Time, are separate
        /// DateTime values, and nothing here combines them.
        /// </summary>
        public DateTime Modified_on_Time { get; set; }
        public DateTime Modified_on { get; set; }
        public DateTime Ending_Date { get; set; }
        public DateTime Starting_Date { get; set; }
        public DateTime Starting_Time { get; set; }
        public string Employee_Name { get; set; }
        public string Order_Manager_Name { get; set; }
        public string Mobile_Phone_No { get; set; }

        public decimal Expected_Hours { get; set; }

        public int Actual_Reference_Point { get; set; }

        public string Order_type { get; set; }
        public bool Is_Fully_Certified { get; set; }
    }
}
