/*
 * Reads location components and plans for a service location from the local database, each method
 * running one query and returning rows in the order its SQL sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Albelio.Solrimex.MobileMaui;
using Albelio.Solrimex.Mobile.Models;

namespace Albelio.Solrimex.Mobile.Repositories
{
    public class LocationComponentRepository
    {
        public static List<LocationComponent> FindBySl(String slNo)
        {

            // Ordering by Parent_Id then Name groups the children of each parent together, sorted
            // by name within the group.
            return App.Database.Connection.Query<LocationComponent>("SELECT * FROM LocationComponent WHERE ServiceLocationNumber = ? ORDER BY Parent_Id, Name",
                    slNo
                );
        }

        public static List<Plan> FindPlansBySl(String slNo)
        {
            return App.Database.Connection.Query<Plan>("SELECT * FROM Plan WHERE ServiceLocationNumber = ? ORDER BY LocationComponent_Id, Sort, Name",
                    slNo
                );
        }

        public static Plan FindPlanById(int id)
        {
            // Returns null when no plan has this Id.
            return   App.Database.Connection.Query<Plan>("SELECT * FROM Plan WHERE Id = ?",
                        id
                    ).FirstOrDefault();
        }


        public  static List<String> FindUniqueSLNumber()
        {
            // Only ServiceLocationNumber is selected, so the other Plan fields stay at defaults
            // and the projection keeps just that value.
            return   App.Database.Connection.Query<Plan>("SELECT DISTINCT ServiceLocationNumber FROM Plan ORDER BY LocationComponent_Id, Name"
                    ).Select(x => x.ServiceLocationNumber).ToList();
        }
    }
}
