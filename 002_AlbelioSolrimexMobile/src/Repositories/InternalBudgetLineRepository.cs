/*
 * Looks up internal budget lines whose unit price code, price book code and index date all equal
 * the given values, returning every match, or an empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Albelio.Solrimex.MobileMaui;
using Albelio.Solrimex.Mobile.Models;

namespace Albelio.Solrimex.Mobile.Repositories
{
    public class InternalBudgetLineRepository
    {
        public static List<InternalBudgetLine> FindUnitPricebookByCode(String unitCode, String pricebookCode, DateTime pricebookDate)
        {
            // Index_Date must match exactly, so a date with another time of day is not found.
            return App.Database.Connection.Query<InternalBudgetLine>("SELECT * FROM InternalBudgetLine WHERE Unit_Price_Code = ? AND Price_Book_Code = ? AND Index_Date = ? ",
                        unitCode,
                        pricebookCode,
                        pricebookDate
                    ).ToList();
        }
    }
}
