/*
 * Identifies a document to fetch by service location, service order and path.
 */
namespace Albelio.Solrimex.Api
{
    public class ApiDocumentDownloadRequest
    {
        public string ServiceLocation { get; set; }

        public string ServiceOrder { get; set; }

        public string Path { get; set; }
    }
}
