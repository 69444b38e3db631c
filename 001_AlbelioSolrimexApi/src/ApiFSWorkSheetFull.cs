/*
 * Bundles a worksheet with its hour lines, item lines and full transit inputs. It also carries the
 * app version, a local path, the work order description and a language ISO text. Every list starts
 * null.
 */
namespace Albelio.Solrimex.Api
{
    using System.Collections.Generic;

    public class ApiFSWorkSheetFull
    {
        public ApiFSWorksheet WorkSheet { get; set; }
        public List<ApiFSWHourline> HourLines { get; set; }
        public List<ApiFSWItemLines> Products { get; set; }
        public List<ApiTransitInputFull> TransitInputs { get; set; }

        public string AppVersion { get; set; }
        public string LocalWorksheetPath { get; set; }
        public string WorkOrderDescription { get; set; }

        public string LanguageISO { get; set; }
    }
}
