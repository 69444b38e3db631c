/*
 * Holds a work order header: source number, description, finished flag, reference point, resource,
 * modified, start and end times, and duration. It also carries spec lines in text and list form,
 * file names, and its service order.
 */
namespace Albelio.Solrimex.Api
{
    using System;
    using System.Collections.Generic;

    public class ApiWorkOrder
    {
        public string Key { get; set; }
        public string No { get; set; }
        public string Source_No { get; set; }
        public string Description { get; set; }
        public bool WO_Finished_Field_Service { get; set; }
        public bool WO_Finished_Field_ServiceSpecified { get; set; }

        public int Actual_Reference_Point { get; set; }
        public string Actual_Reference_Point_Desc { get; set; }
        public string Resource_No { get; set; }

        public DateTime Modified_on { get; set; }
        public DateTime Starting_Date_Time { get; set; }
        public DateTime Ending_Date_Time { get; set; }
        public decimal Duration_Time { get; set; }

        public string SpecLines { get; set; }

        /// <summary>
        /// Files starts null here, unlike ApiServiceOrderFull, where it starts as an empty list.
        /// </summary>
        public List<string> Files { get; set; }

        public List<ApiSLSpecLine> SLSpecLines { get; set; }

        public ApiServiceOrder ServiceOrder { get; set; }

    }
}
