/*
 * Stores and queries plan markers in the local database. Add and Update stamp Modified with local
 * time. Add also gives each new marker a fresh InternalKey, which the two-argument
 * UpdateRecordStateToUnchanged later uses to find the row and write its Id. Lookups filter by
 * plan, state, GuidReference or TransitCode, and the view-model queries map the same Marker
 * columns onto MarkerViewModel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Albelio.Solrimex.Api;
using Albelio.Solrimex.MobileMaui;
using Albelio.Solrimex.Mobile.Models;
using Albelio.Solrimex.Mobile.ViewModels;

namespace Albelio.Solrimex.Mobile.Repositories
{
    public class MarkerRepository
    {
        public static void Add(Marker marker)
        {
            marker.Modified = DateTime.Now;
            // Format "N" gives 32 hex digits without hyphens, and every insert gets a new key.
            marker.InternalKey = Guid.NewGuid().ToString("N");
            App.Database.Connection.Insert(marker, typeof(Marker));
        }

        public static void Update(Marker marker)
        {
            marker.Modified = DateTime.Now;

            App.Database.Connection.Update(marker, typeof(Marker));
        }

        /// <summary>
        /// Deletes every marker row sharing this GuidReference, not just one.
        /// </summary>
        public static void Remove(String guidReference)
        {
            App.Database.Connection.Execute("DELETE FROM Marker WHERE GuidReference = ?", guidReference);
        }

        public static List<Marker> FindByPlan(int plan_Id)
        {
            return App.Database.Connection.Query<Marker>("SELECT * FROM Marker WHERE Plan_Id = ?", plan_Id);
        }

        public static List<MarkerViewModel> FindViewModelsByPlan(int plan_Id)
        {
            // Every result gets the same literal Color string, added as an extra column in the
            // SELECT.
            return App.Database.Connection.Query<MarkerViewModel>("SELECT Marker.*, '#FF0000' as Color FROM Marker WHERE Plan_Id = ?", plan_Id);
        }

        public static List<Marker> FindLast50ByPlan(int plan_Id)
        {
            var markers = App.Database.Connection.Query<Marker>("SELECT * FROM Marker WHERE Plan_Id = ?", plan_Id);

            try
            {
                // Sorting runs in memory after all of the plan's markers are loaded, newest
                // Modified first, capped at 50. If sorting throws, the full unsorted list is
                // returned.
                markers = markers.OrderByDescending(x => x.Modified).Take(50).ToList();
            }
            catch { }

            return markers;
        }

        public static List<Marker> FindByPlansAndSyncStateGeaterThan0(String plans)
        {
            // Keeps only trimmed comma-separated entries that parse as integers, so "3, x ,7"
            // becomes "3,7" before it goes into the IN list. Null input counts as empty.
            var planIds = String.Join(",", (plans ?? String.Empty).Split(',').Select(x => x.Trim()).Where(x => int.TryParse(x, out _)));

            var mr = App.Database.Connection.Query<Marker>("SELECT * FROM Marker WHERE Plan_Id IN (" + planIds + ") and SyncStatus > 0");

            return mr;
        }

        public static List<Marker> FindByPlanAndState(int plan_Id, MarkerState markerState)
        {
            // The enum is written into the SQL as its integer value, while plan_Id is bound as a
            // parameter.
            return App.Database.Connection.Query<Marker>($"SELECT * FROM Marker WHERE Plan_Id = ? AND MarkerState = {(int)markerState}", plan_Id);
        }

        public static List<MarkerViewModel> FindViewModelsByPlanAndState(int plan_Id, MarkerState markerState)
        {
            return App.Database.Connection.Query<MarkerViewModel>($"SELECT Marker.* FROM Marker WHERE Plan_Id = ? AND MarkerState = {(int)markerState}", plan_Id);
        }

        public static List<MarkerViewModel> FindViewModelsByPlanAndNotState(int plan_Id)
        {
            // 0 or 5
            return App.Database.Connection.Query<MarkerViewModel>($"SELECT Marker.* FROM Marker WHERE Plan_Id = {plan_Id} AND MarkerState NOT IN (0, 5)");
        }

        public static Marker FindByGuid(String guid)
        {
            // If several rows share the GUID, the last in result order is returned, and null if
            // none match.
            return App.Database.Connection.Query<Marker>("SELECT * FROM Marker WHERE GuidReference = ?", guid).LastOrDefault();
        }

        public static Marker FindByCode(String code)
        {
            // LIKE lets % and _ in the code act as wildcards, and SQLite compares ASCII letters
            // case-insensitively.
            return App.Database.Connection.Query<Marker>("SELECT * FROM Marker WHERE TransitCode like ?", code).LastOrDefault();
        }

        public static void UpdateRecordStateToUnchanged(int id)
        {
            App.Database.Connection.Execute("UPDATE Marker SET SyncStatus=0,RecordStatus=0 WHERE Id = ?", id);
        }

        public static void UpdateRecordStateToUnchanged(String key, int id)
        {
            // Finds the row by InternalKey rather than Id, so it can replace the Id with the one
            // supplied.
            App.Database.Connection.Execute("UPDATE Marker SET Id = ?, SyncStatus=0, RecordStatus=0 WHERE InternalKey = ?", id, key);
        }
    }
}
