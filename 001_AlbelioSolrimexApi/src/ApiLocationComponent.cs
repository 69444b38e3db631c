/*
 * Forms a tree of location components. Each component holds its plans and child components, and
 * Parent_Id gives the numeric link back to its parent.
 */
namespace Albelio.Solrimex.Api
{
    using System.Collections.Generic;

    public class ApiLocationComponent
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string ServiceLocationNumber { get; set; }

        public int Parent_Id { get; set; }

        public List<ApiPlan> Plans { get; set; }

        public List<ApiLocationComponent> SubComponents { get; set; }
    }
}
