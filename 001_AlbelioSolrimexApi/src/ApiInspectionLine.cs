/*
 * Records one inspection on a transit: status, category, comment, linked picture line and file,
 * resource, fixed date, and the building, address, floor and room. Key is a public field, while
 * every other member is a property.
 */
namespace Albelio.Solrimex.Api
{
    using System;
    public class ApiInspectionLine
    {
        public string Key;
        public int No { get; set; }
        public string Transit_Code { get; set; }
        public string Execution_Status { get; set; }
        public string Inspection_Category { get; set; }
        public string Comment { get; set; }
        public int Transit_Picture_Line { get; set; }
        public string Resource { get; set; }
        public DateTime Inspection_Date_Fixed { get; set; }
        public string Transit_Picture_File { get; set; }
        public string Building { get; set; }
        public string Address { get; set; }
        public string Zipcode { get; set; }
        public string City { get; set; }
        public string Floor { get; set; }
        public string Room { get; set; }

        public string SL { get; set; }

        /// <summary>
        /// IsGuestLine, GuestToken and Name are independent of one another; nothing here requires a
        /// token when the guest flag is set.
        /// </summary>
        public bool IsGuestLine { get; set; }
        public string GuestToken { get; set; }
        public string Name { get; set; }

        public SyncStatus SyncStatus { get; set; }

    }
}
