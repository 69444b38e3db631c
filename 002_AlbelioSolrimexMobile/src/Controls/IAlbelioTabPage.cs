namespace Albelio.Solrimex.Mobile.Controls
{
    /// <summary>
    /// A view shown by an AlbelioTab; OnAppearing is called each time its tab is selected.
    /// </summary>
    public interface IAlbelioTabPage
    {
        void OnAppearing();
    }
}
