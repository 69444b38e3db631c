/*
 * Reads the Document rows whose GuidReference equals the given value from the app's database
 * connection, passing the value as a bound parameter, and returns them as a list.
 */
using System.Collections.Generic;
using Albelio.Solrimex.MobileMaui;

namespace Albelio.Solrimex.Mobile.Repositories
{
    public class DocumentRepository
    {
        public static List<Mobile.Models.Document> FindByReference(string reference)
        {
            return App.Database.Connection.Query<Mobile.Models.Document>(
                "SELECT * FROM Document WHERE GuidReference = ?", reference).ToList();
        }
    }
}
