using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using Albelio.Solrimex.Api;
using Albelio.Solrimex.Mobile.Common;
using Albelio.Solrimex.Mobile.Services;
using AlbelioTranslations;
using Microsoft.Maui.Controls.Xaml;

namespace Albelio.Solrimex.Mobile.Pages;

public partial class FindServiceLocationPage : Microsoft.Maui.Controls.ContentPage
{
	public ApiServiceLocation? SelectedApiServiceLocation { get; set; } = null;
	private Task searchTask;
	private bool search = true;
	private string lastTerm = "";

	public FindServiceLocationPage()
	{
		this.InitializeComponent();

		// Polls the entry every 800 ms rather than reacting to each keystroke, so a search runs
		// only once typing pauses and the text differs from the last term searched. It runs until
		// search is false or the page has left the navigation stack, as after the back button.
		searchTask = new Task(async () => {
				while (this.search && Navigation.NavigationStack.Contains(this))
				{
					await Task.Delay(800);

					if (searchEntry.Text != null)
					{
						//Search alleen als er minosntes 1 karakter meer wordt ingevoerd
						if(searchEntry.Text.Length > 0  && searchEntry.Text != this.lastTerm)
						{
							// Stored before awaiting Find so the next tick does not send the same
							// term again.
							this.lastTerm = searchEntry.Text;
							List<ApiServiceLocation> locations = await ServiceLocationService.Find(searchEntry.Text);
							
							// The loop runs off the UI thread, so list updates are marshalled to
							// the main thread.
							MainThread.BeginInvokeOnMainThread(() => {
								this.locationsListView.ItemsSource = locations;
							});
							
						}
						//Clear pershasen, als er karaakter wordt verwiojderid
						else if (searchEntry.Text.Length == 0)
						{
							// Resetting lets the same term search again after the entry was
							// cleared.
							this.lastTerm = "";
							MainThread.BeginInvokeOnMainThread(() => {
								this.locationsListView.ItemsSource = new List<ApiServiceLocation>();
							});
						}
						
						//Anders alleen, gaar door met volgende karakters totdat er niets meer wordt geschreven
					}
				}
			});
	}

	protected override void OnAppearing()
	{
		// A Task can be started only once, so a reappearing page must not start it again.
		if (this.searchTask.Status == TaskStatus.Created)
			this.searchTask.Start();
	}
			

	private async void Handle_ItemSelected(object sender, SelectedItemChangedEventArgs e)
	{
		this.SelectedApiServiceLocation = (ApiServiceLocation)e.SelectedItem;
	}

	private void cancel_Pressed(object sender, EventArgs e)
	{
        SelectedApiServiceLocation = null;
		// Ends the polling loop at its next tick.
		search = false;
		this.Navigation.PopAsync(false);
	}

	private async void success_Pressed(object sender, EventArgs e)
	{
		if(SelectedApiServiceLocation != null)
		{
			bool answer = await Microsoft.Maui.Controls.Application.Current!.MainPage!.DisplayAlert(
				AppResources.AreYouSure, AppResources.SaveLocationOnDeviceQuestion.Replace("{Location}", SelectedApiServiceLocation.No) , AppResources.Yes, AppResources.No);
			
			if (answer)
			{
				// SelectedApiServiceLocation stays set for the caller to read after the pop.
				search = false;
				await Navigation.PopAsync(true);
			}
		}
		else
		{
			await Microsoft.Maui.Controls.Application.Current!.MainPage.DisplayAlert(
				AppResources.SelectLocation, AppResources.SelectLocationFirst, AppResources.Ok);
		}
		
	}
}
