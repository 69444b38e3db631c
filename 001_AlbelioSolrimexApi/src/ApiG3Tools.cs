/*
 * Describes a tool with its holder, descriptive texts, serial number and a validity state with an
 * end date.
 */
using System;

namespace Albelio.Solrimex.Api
{
    public class ApiG3Tools
    {
        public string Key { get; set; }

        public string ID { get; set; }

        public string Holder { get; set; }

        public string Offered_To { get; set; }

        public string Descr { get; set; }

        public string BrandID_Descr { get; set; }

        public string TypeID_Descr { get; set; }

        public string SerialNo { get; set; }

        public string ObjectMIState { get; set; }

        /// <summary>
        /// Not nullable, so an unset value reads as DateTime.MinValue.
        /// </summary>
        public DateTime MIValidUntilDate { get; set; }

        public string ObjectTypeID_Descr { get; set; }
    }
}
