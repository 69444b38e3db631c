/*
 * A plain data holder that pairs a FilterField with a SearchValue string.
 */
namespace Albelio.Solrimex.Mobile.Controls
{
    public class SelectedFilterField
    {
        public FilterField Field
        {
            get;
            set;
        }
        public string SearchValue
        {
            get;
            set;
        }
    }
}
