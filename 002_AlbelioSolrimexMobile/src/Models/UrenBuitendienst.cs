/*
 * A sqlite-net row keyed by InternalKey, with a code, a name and flags for overtime and for
 * requiring a comment.
 */
using SQLite;

namespace Albelio.Solrimex.Mobile.Models
{
    public class UrenBuitendienst
    {
        [PrimaryKey]
        public string InternalKey { get; set; }
        public string Key { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public bool Overtime { get; set; }
        public bool CommentRequired { get; set; }
    }
}
