/*
 * Returns the ExtraFieldsLogbook rows whose Service_Order_No equals the given service order value,
 * queried with a bound parameter on the app database connection; no match gives an empty list.
 */
using Albelio.Solrimex.MobileMaui;
using System.Collections.Generic;
using System.Linq;

namespace Albelio.Solrimex.Mobile.Repositories
{
    public class ExtraFieldsLogbookRepository
    {
        public static List<Mobile.Models.ExtraFieldsLogbook> FindBySo(string so)
        {
            return App.Database.Connection.Query<Mobile.Models.ExtraFieldsLogbook>(
                "SELECT * FROM ExtraFieldsLogbook WHERE Service_Order_No = ?", so).ToList();
        }
    }
}
