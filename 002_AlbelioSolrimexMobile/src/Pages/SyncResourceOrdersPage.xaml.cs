/*
 * Shows a sync status page that, if an "AuthToken" preference exists, checks API connectivity,
 * alerts on no connection or on an exception, then pushes the resource orders dashboard; otherwise
 * it pushes the login page.
 */
using AlbelioTranslations;

namespace Albelio.Solrimex.Mobile.Pages;

public partial class SyncResourceOrdersPage : ContentPage
{
	/// <summary>
	/// Keeps OnAppearing from starting a second run while one is in progress.
	/// </summary>
	private bool syncRunning = false;
	/// <summary>
	/// Holds the last status text, which names the failing step in the error log and alert.
	/// </summary>
	private string lastSyncText = "";

	public SyncResourceOrdersPage()
	{
		InitializeComponent();
	}

	protected override async void OnAppearing()
	{
		if (syncRunning) return;

		if (Microsoft.Maui.Storage.Preferences.ContainsKey("AuthToken")) {
			syncRunning = true;
			showStatus(AppResources.Syncing);
			try {
				//first waitsometime, otherwise we might start syncing while first page hasn't appeared
				await Task.Delay(500);

				showStatus(AppResources.Connecting);
				bool isConnected = await Api.ApiClient.IsConnectionAvailable();
				if (!isConnected)
				{
					MainThread.BeginInvokeOnMainThread(() => {
						Microsoft.Maui.Controls.Application.Current.MainPage.DisplayAlert(AppResources.Syncing, AppResources.NoConnection, AppResources.Ok);
					});
				}
			} 
			catch (Exception ex)
			{
				Services.ErrorService.Add("syncpage-resourceorders", (lastSyncText + " -- " + ex.ToString()));

				MainThread.BeginInvokeOnMainThread(() => {
					Microsoft.Maui.Controls.Application.Current.MainPage.DisplayAlert(AppResources.Syncing, AppResources.SyncProblemInFunction.Replace("{Function}", lastSyncText), AppResources.Ok);
				});
			}

			// Runs even after a failed check or an exception, so the dashboard opens offline too.
			MainThread.BeginInvokeOnMainThread(() =>
			{
				syncRunning = false;
				Navigation.PushAsync(new ResourceOrders.ResourceOrdersDashboardPage());
			});
		} else {
			syncRunning = false;
			var loginPage = new LoginPage();
			loginPage.Disappearing += (sender, e) => this.InvalidateMeasure();
			await Navigation.PushAsync(loginPage);
		}
	}

	private void showStatus(string text)
	{
		lastSyncText = text;
		MainThread.BeginInvokeOnMainThread(() => {
			syncLabel.Text = text;
		});
	}

	/// <summary>
	/// Returning true swallows the hardware back button.
	/// </summary>
	protected override bool OnBackButtonPressed()
	{
		return true;
	}
}
