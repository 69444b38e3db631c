/*
 * Keeps unbound sensors in the local database. It lists all of them, inserts new ones with
 * generated identifiers and a pending sync state, and deletes given rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Albelio.Solrimex.Api;
using Albelio.Solrimex.MobileMaui;
using Albelio.Solrimex.Mobile.Models;

namespace Albelio.Solrimex.Mobile.Repositories
{
    public class SenbasedRepository
    {
        public static List<UnbindedSenbasedSensor> All()
        {
            return App.Database.Connection.Table<UnbindedSenbasedSensor>().ToList();
        }

        public static void Add(UnbindedSenbasedSensor sensor)
        {
            // One new GUID is copied into Key, InternalKey, LocalGuid and GuidReference, so a new
            // sensor has all four identifiers equal.
            sensor.Key = Guid.NewGuid().ToString("N");
            sensor.InternalKey = sensor.Key;
            sensor.LocalGuid = sensor.Key;
            sensor.SyncStatus = SyncStatus.Pending;
            sensor.GuidReference = sensor.Key;

            App.Database.Connection.Insert(sensor);
        }

        public static void Remove(UnbindedSenbasedSensor sensor)
        {
            App.Database.Connection.Delete(sensor);
        }
    }
}
