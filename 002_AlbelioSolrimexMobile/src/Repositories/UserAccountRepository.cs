/*
 * Reads user accounts from the main SQLite database sorted by Name. FindByWNR matches the
 * ExternalResource column and returns the first such account by name, or null when none matches.
 */
using Albelio.Solrimex.Mobile.Models;
using Albelio.Solrimex.MobileMaui;
using SQLite;
using System.Collections.Generic;
using System.Linq;

namespace Albelio.Solrimex.Mobile.Repositories
{
    public class UserAccountRepository
    {
        public static List<UserAccount> All()
        {
            return App.Database.Connection.Query<UserAccount>("SELECT * FROM UserAccount ORDER BY Name").ToList();
        }

        public static UserAccount FindByWNR(string wnr)
        {
            return App.Database.Connection.Query<UserAccount>("SELECT * FROM UserAccount WHERE ExternalResource = ? ORDER BY Name", wnr).FirstOrDefault();
        }
    }
}
