/*
 * Pairs an Id with a Title, and ToString returns Title, which is null if unset.
 */
namespace Albelio.Solrimex.Mobile.ViewModels
{
    public class OrderTypeViewModel
    {
        public string Title { get; set; }
        public int Id { get; set; }

        public override string ToString()
        {
            return Title;
        }
    }
}
