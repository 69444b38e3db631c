/*
 * Describes a plan for a service location and order: its name, path, width and height, state,
 * type, floor, room, and the markers on it.
 */
namespace Albelio.Solrimex.Api
{
    using System.Collections.Generic;

    public class ApiPlan
    {
        public int Id { get; set; }

        public string ServiceLocationNumber { get; set; }

        public string ServiceOrderNumber { get; set; }

        public string Name { get; set; }

        public string Path { get; set; }

        /// <summary>
        /// LocationComponent_Id, RevisedTo_Id and ParentPlan_Id are integer links to other records
        /// by Id, and any of them left unset stays 0.
        /// </summary>
        public int LocationComponent_Id { get; set; }

        public int RevisedTo_Id { get; set; }

        public PlanState PlanState { get; set; }

        public PlanType PlanType { get; set; }
        public int ParentPlan_Id { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }


        public List<ApiMarker> Markers { get; set; }
        public string Floor { get; set; }
        public string Room { get; set; }
    }
}
