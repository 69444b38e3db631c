/*
 * Holds one transit as a SQLite row keyed by InternalKey. It carries the last service order
 * number, last input date, status and processed flags, construction, fire retardancy and floor
 * plan position. Its fields follow SurveyLine and TransitInput, but it has no LocalGuid,
 * GuidReference or sync fields.
 */
using System;
using Albelio.Solrimex.Api;
using SQLite;

namespace Albelio.Solrimex.Mobile.Models
{
    public class TransitDef
    {
        [PrimaryKey]
        public string InternalKey { get; set; }
        public string Key { get; set; }
        public string Last_Service_Order_No { get; set; }
        public string Code { get; set; }
        public string Indication { get; set; }
        public string Reference { get; set; }
        public string Construction { get; set; }
        public string ConstructionFull { get; set; }
        public string Floor { get; set; }
        public string Room { get; set; }
        public string Comment { get; set; }
        public string Fire_Retardancy_Factor { get; set; }
        public string Fire_Retardancy_FactorFull { get; set; }
        /// <summary>
        /// Status and Processed each have a Specified flag beside them, so the default enum value
        /// or false alone does not show whether a value was given.
        /// </summary>
        public TransitStatus Status { get; set; }
        public bool StatusSpecified { get; set; }
        public bool Processed { get; set; }
        public bool ProcessedSpecified { get; set; }
        public string Floor_plan { get; set; }
        public string Location_code { get; set; }
        public int x_plan { get; set; }
        public bool x_planSpecified { get; set; }
        public int y_plan { get; set; }
        public bool y_planSpecified { get; set; }
        public DateTime Last_Input_date { get; set; }
        public bool Last_Input_dateSpecified { get; set; }
        public int Last_Step { get; set; }
        public string Construction_Category_Full { get; set; }
        public string Construction_Category { get; set; }
        public string Extra1 { get; set; }
        public string Extra2 { get; set; }
        public int Transit_Type { get; set; }
        public string Original_Code { get; set; }
    }
}
