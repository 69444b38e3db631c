/*
 * A sqlite-net row keyed by InternalKey that stores a work order's numbers, description, finished
 * flag, reference point, resource and modification time.
 */
using System;
using SQLite;

namespace Albelio.Solrimex.Mobile.Models
{
    public class Workorder
    {
        [PrimaryKey]
        public string InternalKey { get; set; }
        public string Key { get; set; }
        public string No { get; set; }
        public string Source_No { get; set; }
        public string Description { get; set; }
        public bool WO_Finished_Field_Service { get; set; }
        public int Actual_Reference_Point { get; set; }
        public string Actual_Reference_Point_Desc { get; set; }
        public string Resource_No { get; set; }
        /// <summary>
        /// The property is not nullable, so an unset value reads as DateTime.MinValue.
        /// </summary>
        public DateTime Modified_On { get; set; }
    }
}
