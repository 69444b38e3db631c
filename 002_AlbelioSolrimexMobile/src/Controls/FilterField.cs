/*
 * A plain data holder that pairs a Title string with a DatabaseField string.
 */
namespace Albelio.Solrimex.Mobile.Controls
{
    public class FilterField
    {
        public string Title
        {
            get;
            set;
        }
        public string DatabaseField
        {
            get;
            set;
        }
    }
}
