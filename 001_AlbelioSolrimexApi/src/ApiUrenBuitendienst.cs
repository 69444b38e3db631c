/*
 * Holds a code and name entry with flags for overtime and for whether a comment is required.
 */
namespace Albelio.Solrimex.Api
{
    public class ApiUrenBuitendienst
    {
        public string Key { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public bool Overtime { get; set; }
        public bool CommentRequired { get; set; }
    }
}
