/*
 * Stores one solution with its title, description, image name, ETA number, field of application,
 * quality and last modified date, keyed by InternalKey.
 */
using System;
using SQLite;

namespace Albelio.Solrimex.Mobile.Models
{
    public class Solution
    {
        [PrimaryKey]
        public string InternalKey { get; set; }
        public string Key { get; set; }
        public string Code { get; set; }
        public string Solution_descripion { get; set; }
        public string image_name { get; set; }
        public string ETA_no { get; set; }
        public string Field_of_application { get; set; }
        public string Solution_Title { get; set; }
        public DateTime Last_Modified { get; set; }
        /// <summary>
        /// A plain string; this class enforces no link to any description rows.
        /// </summary>
        public string Solution_Description_Code { get; set; }
        public string Solution_Quality { get; set; }
    }
}
