/*
 * Joins a service order with its file names, transit indications, documents, extra logbook fields
 * and spec lines. It also declares the transit indication record that it lists.
 */
namespace Albelio.Solrimex.Api
{

    using System.Collections.Generic;

    public class ApiTransitIndication
    {
        public string Key;
        public string Service_Order_No;
        public string Code;
        public string Description;
    }

    public class ApiServiceOrderFull
    {
        public ApiServiceOrder ServiceOrder { get; set; }
        /// <summary>
        /// Files is the only list here that starts empty; every other list stays null until
        /// assigned.
        /// </summary>
        public List<string> Files { get; set; } = new List<string>();
        public List<ApiTransitIndication> TransitIndications { get; set; }
        public List<ApiDocument> Documents { get; set; }
        public List<ApiExtraFieldsLogbook> ExtraFieldsLogbook { get; set; }
        public string SpecLines { get; set; }
        public List<ApiSLSpecLine> SLSpecLines { get; set; }
    }
}
