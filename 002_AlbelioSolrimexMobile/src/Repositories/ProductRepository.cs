/*
 * Reads products from the local database, either all of them in SortSequnce order or one by its
 * No, which is null when no product matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Albelio.Solrimex.MobileMaui;
using Albelio.Solrimex.Mobile.Models;

namespace Albelio.Solrimex.Mobile.Repositories
{
    public class ProductRepository
    {
        public  static List<Product> AllProducts()
        {
            // The whole table is loaded first and then sorted in memory.
            return  App.Database.Connection.Table<Product>().ToList().OrderBy(x => x.SortSequnce).ToList();
        }

        public  static Product FindByNo(String no)
        {
            return App.Database.Connection.Query<Product>("SELECT * FROM Product WHERE No = ?", no).FirstOrDefault();
        }
    }
}
