/*
 * Reads and writes field-service worksheets and their hour and item lines in the main SQLite
 * database. Lines belong to a worksheet through GuidReference, which holds the worksheet's
 * LocalGuid (as Remove shows), so the ByWorksheet lookups expect that value. Open worksheets are
 * split by WorksheetType and listed newest first by Worksheet_Date. Remove can also walk through
 * TransitRepository to the worksheet's transit inputs and the rows attached to them before
 * deleting the worksheet itself.
 */
using Albelio.Solrimex.Mobile.Models;
using Albelio.Solrimex.MobileMaui;
using SQLite;
using System.Collections.Generic;
using System.Linq;

namespace Albelio.Solrimex.Mobile.Repositories
{
    public class WorksheetRepository
    {
        public static List<FSWorksheet> FindOpenConstructionWorksheets()
        {
            // Open means no number assigned yet or Transmission_Status 4. A null WorksheetType
            // also counts as a construction worksheet.
            return App.Database.Connection.Query<FSWorksheet>("SELECT * FROM FSWorksheet WHERE (No is NULL OR No = '' OR Transmission_Status=4) AND (WorksheetType = 0 OR WorksheetType IS NULL) ORDER BY Worksheet_Date DESC").ToList();
        }

        /// <summary>
        /// Uses the same open rule as the construction list, but only WorksheetType 1 qualifies
        /// here; a null type never appears in this list.
        /// </summary>
        public static List<FSWorksheet> FindOpenSurveyWorksheets()
        {
            return App.Database.Connection.Query<FSWorksheet>("SELECT * FROM FSWorksheet WHERE (No is NULL OR No = '' OR Transmission_Status=4) AND WorksheetType = 1 ORDER BY Worksheet_Date DESC").ToList();
        }

        public static List<FSWorksheetHourline> FindHoursByWorksheet(string guid)
        {
            return App.Database.Connection.Query<FSWorksheetHourline>("SELECT * FROM FSWorksheetHourline WHERE GuidReference = ?", guid).ToList();
        }
        public static List<FSWItemLine> FindFSWItemsLinesByWorksheet(string guid)
        {
            return App.Database.Connection.Query<FSWItemLine>("SELECT * FROM FSWItemLine WHERE GuidReference = ?", guid).ToList();
        }

        public static List<FSWorksheet> FindUnsyncedWorksheets()
        {
            // BETWEEN is inclusive, so SyncStatus 1 and 2 are returned, while 0, null and anything
            // above 2 are not.
            return App.Database.Connection.Query<FSWorksheet>("SELECT * FROM FSWorksheet WHERE SyncStatus BETWEEN 1 AND 2").ToList();
        }

        public static void Add(FSWorksheet worksheet)
        {
            App.Database.Connection.InsertOrReplace(worksheet);
        }

        public static void Update(FSWorksheet worksheet)
        {
            App.Database.Connection.Update(worksheet);
        }

        public static FSWorksheet FindByInternalKeyOrNu(string key, string no)
        {
            // Matches either the internal key or the number. With no ORDER BY, which row comes
            // first when both match different rows is not defined.
            return App.Database.Connection.Query<FSWorksheet>("SELECT * FROM FSWorksheet WHERE InternalKey = ? OR No = ?", key, no).ToList().FirstOrDefault();
        }


        /// <summary>
        /// With complete false, only the worksheet row is deleted and its lines and transit inputs
        /// stay. With complete true, the rows under each transit input go first, then the inputs,
        /// hour lines and item lines, and the worksheet last. Each statement runs on its own, so if
        /// one throws, the rows deleted before it stay deleted.
        /// </summary>
        public static void Remove(FSWorksheet worksheet, bool complete = false)
        {
            if (complete)
            {
                // The inputs have to be listed here, while the TransitInput rows still exist,
                // because the DELETE of TransitInput below would leave nothing to walk.
                foreach (TransitInput input in TransitRepository.FindInputByWorksheet(worksheet.LocalGuid))
                {
                    Albelio.Solrimex.MobileMaui.App.Database.Connection.Execute("DELETE FROM UnitInput WHERE GuidReference = ?", input.LocalGuid);
                    Albelio.Solrimex.MobileMaui.App.Database.Connection.Execute("DELETE FROM TransitPicture WHERE GuidReference = ?", input.LocalGuid);
                    Albelio.Solrimex.MobileMaui.App.Database.Connection.Execute("DELETE FROM Marker WHERE GuidReference = ?", input.LocalGuid);
                }
                Albelio.Solrimex.MobileMaui.App.Database.Connection.Execute("DELETE FROM TransitInput WHERE GuidReference = ?", worksheet.LocalGuid);
                Albelio.Solrimex.MobileMaui.App.Database.Connection.Execute("DELETE FROM FSWorksheetHourline WHERE GuidReference = ?", worksheet.LocalGuid);
                Albelio.Solrimex.MobileMaui.App.Database.Connection.Execute("DELETE FROM FSWItemLine WHERE GuidReference = ?", worksheet.LocalGuid);
            }
            App.Database.Connection.Delete(worksheet);
        }

        public static void AddHourLine(FSWorksheetHourline hourLine)
        {
            // InsertOrReplace overwrites a line with the same primary key, so re-adding an edited
            // line does not create a duplicate.
            App.Database.Connection.InsertOrReplace(hourLine);
        }

        public static void UpdateHourLine(FSWorksheetHourline hourLine)
        {
            App.Database.Connection.Update(hourLine);
        }

        public static void RemoveHourLine(FSWorksheetHourline hourLine)
        {
            App.Database.Connection.Delete(hourLine);
        }

        public static void AddItemLine(FSWItemLine itemLine)
        {
            App.Database.Connection.InsertOrReplace(itemLine);
        }

        public static void UpdateItemLine(FSWItemLine itemLine)
        {
            App.Database.Connection.Update(itemLine);
        }

        internal static void DeleteItemLine(FSWItemLine itemLine)
        {
            App.Database.Connection.Delete(itemLine);
        }
    }
}
