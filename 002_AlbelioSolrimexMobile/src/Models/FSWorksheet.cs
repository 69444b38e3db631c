/*
 * Describes one worksheet as a SQLite row keyed by InternalKey. It gathers the work and service
 * order numbers, the resource, price book code and index date, status, transmission status, and
 * counts of transit, hour and item lines. Most value fields have a matching Specified flag, each
 * stored in its own column.
 */
using System;
using Albelio.Solrimex.Api;
using SQLite;

namespace Albelio.Solrimex.Mobile.Models
{
    public class FSWorksheet
    {
        [PrimaryKey]
        public string InternalKey { get; set; }
        public string Key { get; set; }
        public string No { get; set; }
        public WorksheetType WorksheetType { get; set; }
        public string Description { get; set; }
        public string Work_Order_No { get; set; }
        public string Service_Order_No { get; set; }
        public DateTime Worksheet_Date { get; set; }
        public bool Worksheet_DateSpecified { get; set; }
        public WorkSheetStatus Status { get; set; }
        public bool StatusSpecified { get; set; }
        public DateTime Date_Created { get; set; }
        public bool Date_CreatedSpecified { get; set; }
        public DateTime Date_Modified { get; set; }
        public bool Date_ModifiedSpecified { get; set; }
        public string No_Series { get; set; }
        /// <summary>
        /// These three counts are stored values; nothing in this class derives them from line rows.
        /// </summary>
        public int No_of_Transit_Lines { get; set; }
        public bool No_of_Transit_LinesSpecified { get; set; }
        public int No_of_Hour_Lines { get; set; }
        public bool No_of_Hour_LinesSpecified { get; set; }
        public int No_of_Item_Lines { get; set; }
        public bool No_of_Item_LinesSpecified { get; set; }
        public string Price_Book_Code { get; set; }
        public DateTime Price_Book_Index_Date { get; set; }
        public bool Price_Book_Index_DateSpecified { get; set; }
        public string Resource_No { get; set; }
        public string Resource_Name { get; set; }
        public Transmission_Status Transmission_Status { get; set; }
        public bool Transmission_StatusSpecified { get; set; }
        /// <summary>
        /// Work_Order_Finished has no Specified flag, so false here also covers a value never
        /// given.
        /// </summary>
        public bool Work_Order_Finished { get; set; }
        public string LocalGuid { get; set; }
        public LocalRecordStatus RecordStatus { get; set; }
        public SyncStatus SyncStatus { get; set; }
        public string LocationCode { get; set; }
        public string LanguageISO { get; set; }
    }
}
