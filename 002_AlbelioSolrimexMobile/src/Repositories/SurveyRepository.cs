/*
 * Stores survey lines in the local database and finds them by GuidReference, by Reference or Code
 * together with Location_Code, or all at once. Add and Update hand the line straight to the
 * connection without setting any fields. Delete removes the line's unit inputs, transit pictures
 * and markers before the line itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Albelio.Solrimex.MobileMaui;
using Albelio.Solrimex.Mobile.Models;

namespace Albelio.Solrimex.Mobile.Repositories
{
    public class SurveyRepository
    {
        public static List<SurveyLine> FindOpenSurveysByGuidReference(String reference)
        {
            // Returns every line with this GuidReference, with no further filter applied.
            return App.Database.Connection.Query<SurveyLine>("SELECT * FROM SurveyLine WHERE GuidReference = ?", reference).ToList();
        }

        public static List<SurveyLine> All()
        {
            return App.Database.Connection.Query<SurveyLine>("SELECT * FROM SurveyLine").ToList();
        }

        public static SurveyLine FindInputByReferenceAndLocation(String reference, String location)
        {
            // Returns the first match or null, and ignores any further matches.
            return App.Database.Connection.Query<SurveyLine>("SELECT * FROM SurveyLine WHERE Reference = ? AND Location_Code = ?", reference, location).ToList().FirstOrDefault();
        }

        public static SurveyLine FindInputByCodeAndLocation(String code, String location)
        {
            return App.Database.Connection.Query<SurveyLine>("SELECT * FROM SurveyLine WHERE Code = ? AND Location_Code = ?", code, location).ToList().FirstOrDefault();
        }

        public static void Add(SurveyLine line)
        {
            App.Database.Connection.Insert(line);
        }

        public static void Update(SurveyLine line)
        {
            App.Database.Connection.Update(line);
        }

        public static void Delete(SurveyLine line)
        {
            // Dependent rows are matched by their GuidReference against the line's LocalGuid.
            App.Database.Connection.Execute("DELETE FROM UnitInput WHERE GuidReference = ?", line.LocalGuid);
            App.Database.Connection.Execute("DELETE FROM TransitPicture WHERE GuidReference = ?", line.LocalGuid);
            App.Database.Connection.Execute("DELETE FROM Marker WHERE GuidReference = ?", line.LocalGuid);

            App.Database.Connection.Delete(line);
        }
    }
}
