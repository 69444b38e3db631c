/*
 * A named service-location component; Id is an int primary key with no auto-increment, so each row
 * needs its own Id.
 */
using SQLite;

namespace Albelio.Solrimex.Mobile.Models
{
    public class LocationComponent
    {
        [PrimaryKey]
        public int Id { get; set; }
        public string Name { get; set; }
        public string ServiceLocationNumber { get; set; }
        public int Parent_Id { get; set; }
    }
}
