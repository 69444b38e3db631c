using Albelio.Solrimex.Mobile.Models;
using Albelio.Solrimex.MobileMaui;
using SQLite;
using System.Collections.Generic;
using System.Linq;

namespace Albelio.Solrimex.Mobile.Repositories
{
    public class WorkorderRepository
    {
        public static List<Workorder> All()
        {
            return App.Database.Connection.Query<Workorder>("SELECT * FROM Workorder").ToList();
        }

        public static Workorder FindByNo(string no)
        {
            // Returns null when no workorder has this number.
            return App.Database.Connection.Query<Workorder>("SELECT * FROM Workorder WHERE No = ?", no).ToList().FirstOrDefault();
        }

        public static Workorder FindLastByServiceOrder(string no)
        {
            // Rows are sorted by No descending and the first is taken, so this returns the highest
            // number for the source order; null when none exists.
            return App.Database.Connection.Query<Workorder>("SELECT * FROM Workorder WHERE Source_No = ? ORDER BY No DESC", no).ToList().FirstOrDefault();
        }
    }
}
