/*
 * Static helpers that insert, delete and query InspectionLine rows directly on the shared App
 * database connection, with no caching between calls.
 */
using Albelio.Solrimex.Mobile.Models;
using System.Collections.Generic;
using System.Linq;
using Albelio.Solrimex.MobileMaui;

namespace Albelio.Solrimex.Mobile.Repositories;

public class InspectionLineRepository
{
    public static void Add(Mobile.Models.InspectionLine inspectionLine)
    {
        App.Database.Connection.Insert(inspectionLine);
    }

    public static List<Mobile.Models.InspectionLine> All()
    {
        // Only lines whose No column is 0 are returned, not the whole table.
        return App.Database.Connection.Query<Mobile.Models.InspectionLine>("SELECT * FROM InspectionLine WHERE No = 0").ToList();
    }

    public static void Remove(Mobile.Models.InspectionLine inspectionLine)
    {
        App.Database.Connection.Delete(inspectionLine);
    }

    public static Mobile.Models.InspectionLine? FindByCode(string code)
    {
        // With LIKE, any % or _ in code acts as a wildcard, and only the first matching row is
        // kept; no match returns null.
        return App.Database.Connection.Query<Mobile.Models.InspectionLine>(
                "SELECT * FROM InspectionLine WHERE Transit_Code like ?", code).ToList().FirstOrDefault();
    }
}
