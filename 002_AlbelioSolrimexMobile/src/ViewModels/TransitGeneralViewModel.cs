/*
 * Flat record of a transit's general data: last service order and resource, worksheet line,
 * location texts, fire-retardancy factor, status and a point on a floor plan. Every value-type
 * field has a paired ...Specified bool beside it, since those types cannot hold null. Nothing here
 * links a value to its flag, so assigning one leaves the other unchanged.
 */
using Albelio.Solrimex.Api;
using Albelio.Solrimex.Mobile.Models;
using System;
using System.ComponentModel.DataAnnotations;

namespace Albelio.Solrimex.Mobile.ViewModels
{
    public class TransitGeneralViewModel
    {
        public string Key { get; set; }
        public string Last_Service_Order_No { get; set; }
        public string Last_Resource_No { get; set; }
        public DateTime Last_Input_date { get; set; }
        public bool Last_Input_dateSpecified { get; set; }
        public string Worksheet_No { get; set; }
        public int Line_No { get; set; }
        public bool Line_NoSpecified { get; set; }
        public string Service_Order_No { get; set; }
        public string Code { get; set; }
        public string Indication { get; set; }
        public string Reference { get; set; }
        public string Construction { get; set; }
        public string Floor { get; set; }
        public string Room { get; set; }
        public string Comment { get; set; }
        public string Fire_Retardancy_Factor { get; set; }
        public Albelio.Solrimex.Api.TransitStatus Status { get; set; }
        public bool StatusSpecified { get; set; }
        public bool Processed { get; set; }
        public bool ProcessedSpecified { get; set; }
        public string Floor_plan { get; set; }
        public string Location_code { get; set; }
        /// <summary>
        /// x_plan and y_plan are integers, so a new instance reports 0,0 with both flags false
        /// until they are assigned.
        /// </summary>
        public int x_plan { get; set; }
        public bool x_planSpecified { get; set; }
        public int y_plan { get; set; }
        public bool y_planSpecified { get; set; }
    }
}
