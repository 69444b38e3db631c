namespace Albelio.Solrimex.Api
{
    /// <summary>
    /// Maps an external account to the resource it signs in as.
    /// </summary>
    public class ApiUserAccount
    {
        public string ExternalResource { get; set; }

        public string ExternalUsername { get; set; }

        /// <summary>
        /// Actually a resource NAME
        /// No ID is yet known
        /// </summary>
        public string Name { get; set; }
    }
}
