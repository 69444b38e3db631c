/*
 * Holds a solution's code, description, image name and URL, title, quality and last modified time.
 * ImageUrl is the only property among the public fields.
 */
namespace Albelio.Solrimex.Api
{
    using System;

    public class ApiSolution
    {
        public string Key;
        public string Code;
        public string Solution_descripion;
        public string image_name;
        public string ETA_no;
        public string Field_of_application;
        public string Solution_Title;
        public string ImageUrl { get; set; }
        public DateTime Last_Modified;

        public string Solution_Description_Code;
        public string Solution_Quality;
    }
}
