/*
 * Describes a document folder tied to a service order, holding its files.
 */
using System.Collections.Generic;

namespace Albelio.Solrimex.Api
{
    public class ApiDocumentsFolder
    {
        public string Name { get; set; }

        public string Location { get; set; }

        public string ServiceOrder { get; set; }

        /// <summary>
        /// Underscores and hyphens become spaces, e.g. "Work_Orders-A" gives "Work Orders A".
        /// </summary>
        public string Title => Name.Replace("_", " ").Replace("-", " ");

        public List<ApiDocumentsFile> Files { get; set; }
    }
}
