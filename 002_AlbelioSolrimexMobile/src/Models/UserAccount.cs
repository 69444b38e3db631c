/*
 * A sqlite-net row keyed by ExternalResource that stores an external username and a name.
 */
using SQLite;

namespace Albelio.Solrimex.Mobile.Models
{
    public class UserAccount
    {
        [PrimaryKey]
        public string ExternalResource { get; set; }
        public string ExternalUsername { get; set; }
        public string Name { get; set; }
    }
}
