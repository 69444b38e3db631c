/*
 * Describes one plan of a service location with its Path, Width, Height, floor, room, state, type
 * and Sort position, linked to other records through integer ids.
 */
using Albelio.Solrimex.Api;
using SQLite;

namespace Albelio.Solrimex.Mobile.Models
{
    public class Plan
    {
        /// <summary>
        /// Id has no auto-increment attribute, so it must be set before insert; a second row left
        /// at 0 collides with the first.
        /// </summary>
        [PrimaryKey]
        public int Id { get; set; }
        public string ServiceLocationNumber { get; set; }
        public string Name { get; set; }
        public string Path { get; set; }
        public int LocationComponent_Id { get; set; }
        public int RevisedTo_Id { get; set; }
        public PlanState PlanState { get; set; }
        public PlanType PlanType { get; set; }
        public int ParentPlan_Id { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public string Floor { get; set; }
        public string Room { get; set; }
        public int Sort { get; set; }
    }
}
