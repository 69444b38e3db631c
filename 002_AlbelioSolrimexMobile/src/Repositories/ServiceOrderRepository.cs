/*
 * Reads service orders and transit indications from the local database. It returns all orders by
 * descending No, one order by number, the orders of a service location, or the indications of an
 * order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Albelio.Solrimex.MobileMaui;
using Albelio.Solrimex.Mobile.Models;

namespace Albelio.Solrimex.Mobile.Repositories
{
    public class ServiceOrderRepository
    {
        public static List<ServiceOrder> All()
        {
            return App.Database.Connection.Table<ServiceOrder>().ToList().OrderByDescending(x => x.No).ToList();
        }

        public static List<TransitIndication> FindIndicationsByServiceOrder(String so)
        {
            // Rows with a null or blank Code or Description are dropped after the query, and
            // FindAll keeps the Description order from the SQL.
            return App.Database.Connection.Query<TransitIndication>("SELECT * FROM TransitIndication WHERE Service_Order_No = ? ORDER BY Description", so)
                    .ToList().FindAll(x => !String.IsNullOrWhiteSpace(x.Code) && !String.IsNullOrWhiteSpace(x.Description));
        }

        public static ServiceOrder FindBySo(String service_Order_No)
        {
            // Returns null when no order has this number.
            return App.Database.Connection.Query<ServiceOrder>("SELECT * FROM ServiceOrder WHERE No = ?", service_Order_No).FirstOrDefault();
        }

        public static List<ServiceOrder> FindBySl(String sl)
        {
            return App.Database.Connection.Query<ServiceOrder>("SELECT * FROM ServiceOrder WHERE Service_Location_No = ?", sl);
        }
    }
}
