/*
 * Bundles a transit definition with its unit definitions, pictures and last inspection line. The
 * constructor creates only the empty Pictures list, so UnitsDefs starts null.
 */
namespace Albelio.Solrimex.Api
{
    using System.Collections.Generic;

    public class ApiTransitDefFull
    {
        public ApiTransitDefFull()
        {
            Pictures = new List<ApiTransitPicture>();
        }

        public ApiTransitDef Transit { get; set; }
        public List<ApiUnitsDef> UnitsDefs { get; set; }
        public List<ApiTransitPicture> Pictures { get; set; }
        public ApiInspectionLine LastInspectionLine { get; set; }
    }
}
