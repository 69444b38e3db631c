/*
 * Resource order lists: orders still to send, or the history.
 */
namespace Albelio.Solrimex.Mobile.Views.ResourceOrder
{
    public enum ResourceOrderViewType
    {
        ToSend,
        History
    }
}
