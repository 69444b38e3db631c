/*
 * Shows a transit picture and asks a yes/no question about it, passing the answer to the Approved
 * callback. On first OnAppearing it loads the transit's pictures once. It picks the last one of
 * type AFTER, or else the newest by creation date. A background task downloads that file into the
 * app-data cache if it is absent, then shows it on the main thread. Transit must be set before
 * OnAppearing. Tapping opens the cached image in a modal page, one at a time.
 */
using Albelio.Solrimex.Mobile.Controls;
using Albelio.Solrimex.Mobile.ViewModels;
using Microsoft.Maui.Storage;
using System.Text.Json;

namespace Albelio.Solrimex.Mobile.Views.Transits;

public partial class TransitAskStateView : ContentView, IAlbelioPaginationPage
{
    private List<Models.TransitPicture> pictures;
    
    private string imagePath { get; set; }
    public TransitAskStateView()
	{
		InitializeComponent();
        


    }

	public ViewModels.TransitInputViewModel Transit { get; set; }
    public event EventHandler toNextPage;

    public bool IsValidForNextPage()
    {
        return false;
    }

    public void OnAppearing()
    {
        // Because of this null check, loading happens only on first appearance; an empty result is
        // not retried.
        if (pictures == null)
        {
            pictures = Repositories.TransitPictureRepository.FindDefByTransit(Transit.Transit.Code);
            // Example: pictures typed BEFORE, AFTER, AFTER give the second AFTER by list order;
            // with no AFTER, the latest Creation_Date wins.
            var lastPicture = pictures.FindAll(x => x.Document_Type == "AFTER").LastOrDefault();
            if (lastPicture == null)
                lastPicture = pictures.OrderBy(x => x.Creation_Date).LastOrDefault();
            if (lastPicture != null)
            {
                Task.Run(async () =>
                {
                    try
                    {
                        var Folder = FileSystem.AppDataDirectory + "/AlbelioCache/" + lastPicture.ServiceLocationNoFixed;
                        var filePath = Path.Combine(Folder, lastPicture.File);
                        if (!File.Exists(filePath))
                        {
                            await Services.DownloadService.GetNavFile("/ServiceLocaties/" + lastPicture.ServiceLocationNoFixed + "/Sparingen/" + lastPicture.File, Folder, false);
                        }
                        imagePath = filePath;
                        // Needed because this runs on a thread-pool thread, not the UI thread.
                        MainThread.BeginInvokeOnMainThread(() => { picture.Source = filePath; });
                    }
                    catch (Exception)
                    {

                    }

                });
            }

        }
    }

    public Action<bool> Approved { get; set; }

    

    
    private Pages.LargePhotoPage? photoPage = null;
    public bool IsValidForPrefPage()
    {
        return true;
    }

    private void no_Pressed(object sender, EventArgs e)
    {
        if (Approved != null)
        {
            Approved(false);
        }
    }

    private void yes_Pressed(object sender, EventArgs e)
    {
        if (Approved != null)
        {
            Approved(true);
        }
    }

    private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
    {
        // A second tap while the large view is open is ignored; the Disappearing handler clears
        // the field so later taps work again.
        if (photoPage != null)
            return;

        photoPage = new Pages.LargePhotoPage();
        photoPage.Disappearing += (sender2, e2) => { photoPage = null; };
        // Null until the background load has finished.
        photoPage.PhotoPath = this.imagePath;
        await Navigation.PushModalAsync(photoPage);
    }
}
