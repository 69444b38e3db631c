/*
 * Pairs a file name with its extension and derives a readable title.
 */
using System.Linq;

namespace Albelio.Solrimex.Api
{
    public class ApiDocumentsFile
    {
        public string Name { get; set; }

        public string Extension { get; set; }

        public string Title
        {
            get
            {
                // Drops the part after the last dot, and remaining dots become spaces; e.g.
                // "site_plan.v2.pdf" gives "site plan v2", and a name without a dot gives "".
                var parts = Name.Split('.');
                return string.Join(" ", parts.Take(parts.Length - 1)).Replace("_", " ").Replace("-", " ");
            }
        }
    }
}
