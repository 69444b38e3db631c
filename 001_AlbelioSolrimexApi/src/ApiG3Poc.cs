/*
 * Carries an order's percentage of completion together with who last changed it, when, and its
 * manager.
 */
using System;

namespace Albelio.Solrimex.Api
{
    public class ApiG3PoC
    {
        public string Key { get; set; }

        public string No { get; set; }

        public string Type { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// A whole number; no range check is applied here.
        /// </summary>
        public int Percentage_of_completion { get; set; }

        public DateTime POC_modified { get; set; }

        public string POC_modified_by { get; set; }

        public string POC_Manager { get; set; }

        public string OrderKind { get; set; }
    }
}
