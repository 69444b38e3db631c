/*
 * A ScrollView whose vertical scroll bar is always visible, set once at construction.
 */
namespace Albelio.Solrimex.Mobile.Controls
{
    public class ScrollViewWithBars : ScrollView
    {
        public ScrollViewWithBars()
        {
            this.VerticalScrollBarVisibility = ScrollBarVisibility.Always;
        }
    }
}
