/*
 * Lists service locations in descending No order and deletes a location together with its
 * dependent local data.
 */
using System.Collections.Generic;
using System.Linq;
using Albelio.Solrimex.MobileMaui;
using Albelio.Solrimex.Mobile.Models;

namespace Albelio.Solrimex.Mobile.Repositories
{
    public class ServiceLocationRepository
    {
        public static List<ServiceLocation> All()
        {
            return App.Database.Connection.Table<ServiceLocation>().ToList().OrderByDescending(x => x.No).ToList();
        }

        public static void RemoveLocation(ServiceLocation serviceLocation)
        {
            // UnitDef rows are removed for each transit definition returned for this location, and
            // this runs before the location's TransitDef rows are deleted.
            foreach (var immutableTransitDef in TransitRepository.FindDefByLocation(serviceLocation.No))
            {

                App.Database.Connection.Execute("DELETE FROM UnitDef WHERE Transit_Code = ?", immutableTransitDef.Code);
            }
            App.Database.Connection.Execute("DELETE FROM TransitPicture WHERE ServiceLocationNoFixed = ?", serviceLocation.No);
            
            App.Database.Connection.Execute("DELETE FROM TransitDef WHERE Location_Code = ?", serviceLocation.No);

            // Only manually added service orders of the location are deleted, and the others stay.
            App.Database.Connection.Execute("DELETE FROM ServiceOrder WHERE Service_Location_No = ? AND IsManualAdded=1", serviceLocation.No);

            App.Database.Connection.Delete(serviceLocation);
        }
    }
}
