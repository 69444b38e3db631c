/*
 * Holds one ranked sort field for a service order's logbook, with header and new-page flags.
 */
namespace Albelio.Solrimex.Api
{

    public class ApiLogbookSortings
    {
        public string Key { get; set; }
        public string Service_Order_No { get; set; }
        public int Rank { get; set; }
        public string Field_Name { get; set; }
        public bool Include_Header { get; set; }
        public bool New_Page { get; set; }
    }
}
