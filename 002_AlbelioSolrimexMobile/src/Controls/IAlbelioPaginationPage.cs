namespace Albelio.Solrimex.Mobile.Controls
{
    /// <summary>
    /// A view shown as one step of an AlbelioPaginationBar. The bar asks it whether the step may be
    /// left, and the view raises toNextPage to move on by itself.
    /// </summary>
    public interface IAlbelioPaginationPage : IView
    {
        bool IsValidForNextPage();
        bool IsValidForPrefPage();
        bool IsVisible { get; set; }
        void OnAppearing();
        event EventHandler toNextPage;
    }
}
