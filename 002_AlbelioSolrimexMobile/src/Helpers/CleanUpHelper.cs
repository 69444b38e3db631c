/*
 * Deletes local rows that no longer belong to anything in the ServiceOrder table, using raw SQL on
 * App.Database.Connection. Only rows whose Key contains ';' are considered. Transit and unit
 * inputs go when their service order is gone. Transit definitions and pictures go when their
 * location is gone, unless the stored location was added manually. Worksheets and their hour and
 * item lines are then removed. The database is reopened only when transit rows and at least one
 * worksheet were deleted.
 */
using System;
using System.Linq;
using Albelio.Solrimex.Mobile.Models;
using Albelio.Solrimex.Mobile.Repositories;
using Albelio.Solrimex.MobileMaui;
using SQLite;

namespace Albelio.Solrimex.Mobile.Helpers
{
    public class CleanUpHelper
    {
        public static void CleanUp()
        {
            #region Transits
            //TransitInput
            var serviceOrders = App.Database.Connection.Query<StringResult>("select distinct Service_Order_No as TextValue from TransitInput where Key like '%;%'");
            var activeServiceOrders = App.Database.Connection.Query<StringResult>("select distinct No as TextValue from ServiceOrder");
            var needReOpen = false;
            foreach (var soNumber in serviceOrders)
            {
                // A linear search per order number, so the cost grows with both list sizes.
                if (activeServiceOrders.Find(x => x.TextValue.Equals(soNumber.TextValue)) == null)
                {
                    // A null order number is bound as an empty string, so rows with an empty
                    // number are the ones deleted. UnitInput rows go in the same pass as their
                    // transit inputs.
                    App.Database.Connection.Execute("DELETE FROM TransitInput WHERE Service_Order_No = ? AND Key like '%;%'", soNumber.TextValue ?? "");
                    App.Database.Connection.Execute("DELETE FROM UnitInput WHERE Service_Order_No = ? AND Key like '%;%'", soNumber.TextValue ?? "");
                    needReOpen = true;
                }
            }
            //TransitDef
            var serviceLocations = App.Database.Connection.Query<StringResult>("select distinct Location_Code as TextValue from TransitDef where Key like '%;%'");
            var activeServiceLocations = App.Database.Connection.Query<StringResult>("select distinct Service_Location_No as TextValue from ServiceOrder");
            var storedServiceLocations = ServiceLocationRepository.All();
            foreach (var slNumber in serviceLocations)
            {
                if (activeServiceLocations.Find(x => x.TextValue.Equals(slNumber.TextValue)) == null)
                {
                    var sl = storedServiceLocations.Find(x => x.No.Equals(slNumber.TextValue));
                    // A location missing from the repository is also removed. Only a stored
                    // location with ManuelAdded set keeps its rows.
                    if (sl == null || !sl.ManuelAdded)
                    {
                        // Unlike the picture delete below, this delete has no Key filter, so every
                        // definition for the location goes.
                        App.Database.Connection.Execute("DELETE FROM TransitDef WHERE Location_Code = ?", slNumber.TextValue ?? "");
                        App.Database.Connection.Execute("DELETE FROM TransitPicture WHERE ServiceLocationNoFixed = ? AND Key like '%;%'", slNumber.TextValue ?? "");
                        needReOpen = true;
                    }
                }
            }
            #endregion

            // Execute returns the affected row count, and the cleanup of dependent lines depends
            // on that count.
            var deletedWorksheetCount = App.Database.Connection.Execute("DELETE FROM FSWorksheet WHERE Key LIKE '%;%' AND (No is not null OR No <> '')");
            Console.WriteLine(deletedWorksheetCount);
            if (deletedWorksheetCount > 0)
            {
                // Hour lines and item lines are removed only when at least one worksheet row was
                // deleted in this call.
                App.Database.Connection.Execute("DELETE FROM FSWorksheetHourline WHERE Key LIKE '%;%'");
                App.Database.Connection.Execute("DELETE FROM FSWItemLine WHERE Key LIKE '%;%'");
                // If transit rows were deleted but no worksheet was, the database is not reopened.
                if (needReOpen) { App.Database.ReOpen(); }
            }
        }
    }


    /// <summary>
    /// Holds a single text column from a query. The SQL must alias the column to TextValue for the
    /// value to be filled.
    /// </summary>
    public class StringResult
    {
        public string TextValue { get; set; }
    }
}
