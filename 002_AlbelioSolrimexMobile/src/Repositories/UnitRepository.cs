/*
 * Static queries and writes against the app's main SQLite connection for unit definitions, unit
 * inputs and unit price book rows. Every query binds its arguments through ? placeholders and
 * turns the rows into a list, so callers get plain objects rather than a live cursor. Unit inputs
 * are found either by transit code plus worksheet number or by the GuidReference that links them
 * to a parent record. Writes go straight to sqlite-net's InsertOrReplace, Update and Delete, which
 * locate the row by the model's primary key.
 */
using Albelio.Solrimex.Mobile.Models;
using Albelio.Solrimex.MobileMaui;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Albelio.Solrimex.Mobile.Repositories
{
    public class UnitRepository
    {
        public static List<UnitDef> FindDefByTransit(string code)
        {
            Console.WriteLine("loading units for " + code);
            return App.Database.Connection.Query<UnitDef>("SELECT * FROM UnitDef WHERE Transit_Code = ?", code).ToList();
        }

        public static List<UnitInput> FindInputByTransitAndWorksheet(string code, string worksheet_No)
        {
            return App.Database.Connection.Query<UnitInput>("SELECT * FROM UnitInput WHERE Transit_Code = ? and Worksheet_No = ?", code, worksheet_No).ToList();
        }

        public static List<UnitInput> FindInputByGuid(string guid)
        {
            return App.Database.Connection.Query<UnitInput>("SELECT * FROM UnitInput WHERE GuidReference = ?", guid).ToList();
        }

        public static UnitPricebook FindUnitPricebookByCode(string unitCode, string pricebookCode, DateTime pricebookDate)
        {
            // The date is compared as text: date(Index_Date) yields yyyy-MM-dd and the parameter
            // is formatted the same way, so a stored value at 14:30 and a parameter at 09:00 on
            // the same day both reduce to one string and match. Only the first matching row is
            // returned, or null when there is none.
            return App.Database.Connection.Query<UnitPricebook>("SELECT * FROM UnitPricebook WHERE Code = ? AND Price_Book_Code = ? AND date(Index_Date) = ? ", unitCode, pricebookCode, pricebookDate.Date.ToString("yyyy-MM-dd")).ToList().FirstOrDefault();
        }

        public static List<UnitPricebook> FindUnitPricebook(string pricebookCode, DateTime pricebookDate)
        {
            return App.Database.Connection.Query<UnitPricebook>("SELECT * FROM UnitPricebook WHERE Price_Book_Code = ? AND date(Index_Date) = ? ", pricebookCode, pricebookDate.Date.ToString("yyyy-MM-dd")).ToList();
        }


        public static void AddInput(UnitInput unit)
        {
            // InsertOrReplace overwrites an existing row with the same primary key, so one call
            // serves both a first save and a re-save of an input.
            App.Database.Connection.InsertOrReplace(unit);
        }

        public static void UpdateInput(UnitInput unit)
        {
            App.Database.Connection.Update(unit);
        }

        public static void RemoveInput(UnitInput unit)
        {
            // An input whose InternalKey is null, empty or whitespace is not deleted, and the call
            // does nothing.
            if (!String.IsNullOrWhiteSpace(unit.InternalKey))
            {
                App.Database.Connection.Delete(unit);
            }
        }
    }
}
