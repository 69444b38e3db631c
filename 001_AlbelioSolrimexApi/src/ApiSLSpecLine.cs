/*
 * Holds one numbered specification line of a service location, with a code and its value kept as
 * text.
 */
namespace Albelio.Solrimex.Api
{
    public class ApiSLSpecLine
    {
        public string Key { get; set; }

        public string Type { get; set; }

        public string Service_Location_No { get; set; }

        public int Line_No { get; set; }

        public string Description { get; set; }

        public string Specification_Code { get; set; }

        public string Value { get; set; }
    }
}
