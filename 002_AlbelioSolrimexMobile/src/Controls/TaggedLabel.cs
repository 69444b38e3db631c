/*
 * A Label with extra settable data, a name string, an arbitrary object, an integer Parent_Id and
 * an ItemState. It adds no behaviour of its own.
 */
using Albelio.Solrimex.Mobile.Views.LocationComponents;

namespace Albelio.Solrimex.Mobile.Controls
{
    public class TaggedLabel : Label
    {

        public TaggedLabel()
        {
        }

        public string TagName {
            get; set;
        }

        public object TagObject {
            get;
            set;
        }

        public int Parent_Id {
            get; set;
        }

        public ItemState State {
            get; set;
        }
    }
}
