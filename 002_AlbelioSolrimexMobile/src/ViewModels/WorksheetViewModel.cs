/*
 * Holds one logbook worksheet for viewing. It keeps header values as strings, such as Date, Hours
 * and Status, and flags for certification and work completion. It also has six child lists
 * (transits, hour lines, item lines, transit indications, documents and extra logbook fields) and
 * the underlying FSWorksheet.
 */
using Albelio.Solrimex.Mobile.Models;
using Albelio.Solrimex.Mobile.Services;
using System.Collections.Generic;
using System.Linq;

namespace Albelio.Solrimex.Mobile.ViewModels
{
    /// <summary>
    /// This class manages the data from the logbook and viewing the logbook
    /// </summary>
    public class WorksheetViewModel
    {
        /// <summary>
        /// Every list starts empty so views can iterate without null checks; WorksheetType defaults
        /// to Worksheet, while Worksheet, the strings and the flags stay null or false.
        /// </summary>
        public WorksheetViewModel()
        {
            Transits = new List<TransitInputViewModel>();
            HoursLines = new List<FSWorksheetHourline>();
            ItemLines = new List<FSWItemLine>();
            TransitIndications = new List<TransitIndication>();
            Documents = new List<Document>();
            WorksheetType = WorkSheetVMType.Worksheet;
            ExtraFieldsLogbook = new List<ExtraFieldsLogbook>();
        }
        public WorkSheetVMType WorksheetType { get; set; }
        public string LocalWorksheetPath { get; set; }
        public string Date { get; set; }
        public string Title { get; set; }
        public string Hours { get; set; }
        public string Status { get; set; }
        public string Image { get; set; }
        public string Address { get; set; }
        public string ZipCodeCity { get; set; }
        public string Company { get; set; }
        public string ContactPerson { get; set; }
        public string ContactTelephone { get; set; }
        public string Description { get; set; }
        public string Service_Order_No { get; set; }
        public bool IsNew { get; set; }
        public string Order_Kind { get; set; }
        public string LocationCode { get; set; }
        public string LastReferenceNumber { get; set; }
        /// <summary>
        /// SyncStatus is text here, unlike the SyncStatus enum used on TransitInput, so the two
        /// cannot be compared directly.
        /// </summary>
        public string SyncStatus { get; set; }
        public bool Is_Fully_Certified { get; set; }
        public bool IsSenbased { get; set; }
        public string SenbasedGroup { get; set; }
        public bool Work_Order_Finished { get; set; }
        public string OrderType { get; set; }
        /// <summary>
        /// Transits hold full TransitInputViewModel wrappers, so each one built through its
        /// constructor carries its own LocalGuid and marked-for-create status.
        /// </summary>
        public List<TransitInputViewModel> Transits { get; set; }
        public List<FSWorksheetHourline> HoursLines { get; set; }
        public List<FSWItemLine> ItemLines { get; set; }
        public List<TransitIndication> TransitIndications { get; set; }
        public List<Document> Documents { get; set; }
        public List<ExtraFieldsLogbook> ExtraFieldsLogbook { get; set; }
        public FSWorksheet Worksheet { get; set; }
    }
}
