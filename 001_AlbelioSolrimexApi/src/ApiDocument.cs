/*
 * Holds a document's key, number, file, type and two dates, mixing public fields with a single
 * auto-property.
 */
namespace Albelio.Solrimex.Api
{
    using System;

    public class ApiDocument
    {
        public string Key;
        public string No;
        public DateTime Creation_Date;
        public string File;
        public string DocumentLinkRecordID { get; set; }
        public DateTime Modified;
        public string Document_Type;
    }
}
