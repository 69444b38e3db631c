/*
 * A page that loads PoC records from PocService, lists those whose OrderKind is not "R", and lets
 * the user edit each one's new percentage, send the changed ones, discard edits, or open a service
 * order's detail page. OnAppearing fills the shared pocs field on a background task and binds the
 * filtered list on the main thread. Send and cancel both rebuild that list by calling OnAppearing
 * again, so any edits not yet sent are dropped.
 */
using Albelio.Solrimex.Api;
using Albelio.Solrimex.Mobile.Services;
using Albelio.Solrimex.Mobile.ViewModels;

namespace Albelio.Solrimex.Mobile.Pages.PoC;

public partial class PoCDashboardPage : ContentPage
{
    private List<PocViewModel> pocs;

    public PoCDashboardPage()
	{
		// Setting the page as its own binding context before InitializeComponent makes the XAML
		// bindings resolve against this page.
		BindingContext = this;
		InitializeComponent();
	}

	protected override void OnAppearing()
	{
		// Fetching and mapping run off the UI thread; only the list binding below is sent back to
		// the main thread.
		Task.Run(async () =>
		{
			List<ApiG3PoC> response = await PocService.All();
			pocs = MapperInstance.Instance.Mapper.Map<List<PocViewModel>>(response);
			// Seeding NewPoc with the stored percentage makes the editable value start at the
			// current completion.
			pocs.ForEach(x => {
				x.NewPoc = x.Percentage_of_completion;
			} );
			MainThread.BeginInvokeOnMainThread(() =>
			{
				// The list is cleared before the new filtered list is bound.
				pocsListView.ItemsSource = null;
				var pocsToDisplay = pocs.FindAll(x => x.OrderKind != "R");
				Console.WriteLine($"to show {pocsToDisplay.Count}");
				pocsListView.ItemsSource = pocsToDisplay;
			});
		});
	}

    private async void sendButton_Pressed(object sender, EventArgs e)
    {
		// popup confirmation
		if (await Application.Current.MainPage.DisplayAlert(AlbelioTranslations.AppResources.AreYouSure, AlbelioTranslations.AppResources.AreYouSure, AlbelioTranslations.AppResources.Yes, AlbelioTranslations.AppResources.No))
		{
			// foreach changed poc calculate the new poc
			var pocsToUpdate = pocs.FindAll(x => x.HasChanged);
            // The edited value is copied into Percentage_of_completion so the mapping to ApiG3PoC
            // carries it to the server.
            pocsToUpdate.ForEach(x => {
                x.Percentage_of_completion = x.NewPoc;
            });

            var result = PocService.Update(MapperInstance.Instance.Mapper.Map<List<ApiG3PoC>>(pocsToUpdate));
			if (result != null)
			{
				pocsListView.ItemsSource = null;
				// small delay for server to process the send
				await Task.Delay(1100);
				// Calling OnAppearing directly reloads the list from the server after the send.
				OnAppearing();
			}
			else
			{
				await Application.Current.MainPage.DisplayAlert(AlbelioTranslations.AppResources.Failed, AlbelioTranslations.AppResources.UnfortunatelySendingThePocFailed, AlbelioTranslations.AppResources.Ok);
			}
		}
    }

    private async void cancelButton_Pressed(object sender, EventArgs e)
    {
        if (await Application.Current.MainPage.DisplayAlert(AlbelioTranslations.AppResources.AreYouSure, AlbelioTranslations.AppResources.AreYouSure, AlbelioTranslations.AppResources.Yes, AlbelioTranslations.AppResources.No))
        {
			pocsListView.ItemsSource = null;
			// Reloading replaces pocs with fresh view models, which discards the user's unsent
			// NewPoc edits.
			OnAppearing();
        }
    }

    private async void showSoButton_Pressed(object sender, EventArgs e)
    {
        Button button = (Button)sender;
        // The row's button shares the list item's binding context, which gives the order number to
        // look up.
        ApiG3PoC poc = (ApiG3PoC)button.BindingContext;
        var result = await ServiceOrderService.FullByNo(poc.No);
        if (result == null)
        {
            await DisplayAlert("Niet gevonden", $"De SO {poc.No} is niet gevonden", "Sluiten");
            return;
        }
        Console.WriteLine(result.ServiceOrder.No);
        PocDetailPage pocDetailPage = new PocDetailPage();
        pocDetailPage.ApiServiceOrderFull = result;
        await Navigation.PushAsync(pocDetailPage);
    }

    private async void searchButton_Pressed(object sender, EventArgs e)
    {
        var result = await DisplayPromptAsync("Zoeken", "Voer een SO nummer in");
        if (!string.IsNullOrWhiteSpace(result))
        {
            // Matching is case-insensitive substring on the loaded list, so entering "abc" finds a
            // No of "XABC1". The null-conditional covers a search made before the first load has
            // filled pocs.
            var foundInPocList = pocs?.Find(x => x.No.ToLower().Contains(result.ToLower()));
            string soNo = foundInPocList?.No;
            if (string.IsNullOrWhiteSpace(soNo))
            {
                // When nothing in the local list matches, the server search is tried and its first
                // hit is used.
                var searchResult = await ServiceOrderService.FlatSearch(result);
                if (searchResult.Any())
                {
                    soNo = searchResult[0].No;
                }
            }
            if (!string.IsNullOrEmpty(soNo)) { 
                        var serviceOrderResult = await ServiceOrderService.FullByNo(soNo);
                        if (serviceOrderResult == null)
                        {
                            await DisplayAlert("Niet gevonden", $"De SO {soNo} is niet gevonden", "Sluiten");
                            return;
                        }
                        Console.WriteLine(serviceOrderResult.ServiceOrder.No);
                        PocDetailPage pocDetailPage = new PocDetailPage();
                        pocDetailPage.ApiServiceOrderFull = serviceOrderResult;
                        await Navigation.PushAsync(pocDetailPage);
            }
            else
            {
                await DisplayAlert("Niet gevonden", $"De SO {result} is niet gevonden", "Sluiten");
            }
        }
    }
}
