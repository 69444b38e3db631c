/*
 * Describes a language by key, number, description and ISO code.
 */
namespace Albelio.Solrimex.Api
{
    public class ApiLanguage
    {
        public string Key { get; set; }

        public int No { get; set; }

        public string Description { get; set; }

        public string ISO_code { get; set; }

        /// <summary>
        /// Lists and string formatting show the description, or null if it is unset.
        /// </summary>
        public override string ToString()
        {
            return Description;
        }
    }
}
