/*
 * Shows the lines of the open declaration in a list, lets the user add or edit a line on a
 * separate page, and sends the whole declaration. currentDeclaration is loaded on first appearance
 * by DeclarationHelper.GetOpenDeclaration. It is written back under "currentdeclaration" on later
 * appearances and whenever an add or edit page disappears. Sending first uploads each line's
 * cached image files, then submits the declaration through DeclarationService.Add. Only when the
 * result is Saved does it fetch a new open declaration and rebind the list.
 */
using Albelio.Solrimex.Api;
using Albelio.Solrimex.Mobile.Api;
using Albelio.Solrimex.Mobile.Controls;
using Albelio.Solrimex.Mobile.Helpers;
using Albelio.Solrimex.Mobile.Pages.Declarations;
using Albelio.Solrimex.Mobile.Services;

namespace Albelio.Solrimex.Mobile.Views.Declarations;

public partial class OpenDeclarationView : ContentView, IAlbelioTabPage
{
    /// <summary>
    /// Shared by all handlers; null until the first OnAppearing load finishes, and replaced after a
    /// successful send.
    /// </summary>
    private ApiDeclaration currentDeclaration;


    public OpenDeclarationView()
	{
        // The view is its own binding context, set before the XAML loads so that markup bindings
        // resolve against this instance.
        BindingContext = this;
		InitializeComponent();
   }

    public void OnAppearing()
    {
        // Loading and saving run off the UI thread, so the list itself is updated through
        // MainThread.
        Task.Run(async () =>
        {
            // The first appearance loads the declaration; later appearances save the in-memory
            // copy instead of reloading it, which keeps unsent edits.
            if (currentDeclaration == null)
            {
                currentDeclaration = await DeclarationHelper.GetOpenDeclaration(false);
            }
            else
            {
                await DeclarationHelper.WriteToFolder(currentDeclaration, "currentdeclaration");
            }
            MainThread.BeginInvokeOnMainThread(() =>
            {
                // Setting null first makes the list rebuild even when the same collection, changed
                // in place, is assigned again.
                declarationsListView.ItemsSource = null;
                declarationsListView.ItemsSource = currentDeclaration.DeclarationLines;
            });
        });
    }

    private void addLineButton_Pressed(object sender, EventArgs e)
    {
        NewDeclarationPage? newPage = null;
        newPage = new NewDeclarationPage();
        newPage.Declaration = currentDeclaration;
        newPage.DeclarationLine = new ApiDeclarationLine();
        // The new line gets a fresh GUID in "N" format: 32 hex digits with no dashes.
        newPage.DeclarationLine.Guid = Guid.NewGuid().ToString("N");
        // The page edits currentDeclaration directly, so saving when the page closes keeps
        // whatever it added.
        newPage.Disappearing += delegate
        {
            DeclarationHelper.WriteToFolder(currentDeclaration, "currentdeclaration");
        };
        Navigation.PushAsync(newPage);
    }

    private async void sendButton_Pressed(object sender, EventArgs e)
    {
        // A missing or empty declaration is not sent, and no message is shown.
        if (currentDeclaration?.DeclarationLines != null && currentDeclaration.DeclarationLines.Count > 0)
        {
            if (await Application.Current.MainPage.DisplayAlert(AlbelioTranslations.AppResources.AreYouSure, "Declaratie versturen?", AlbelioTranslations.AppResources.Ok, AlbelioTranslations.AppResources.Cancel))
            {
                string cacheFolder = FileSystem.AppDataDirectory + "/AlbelioCache/declarations/";
                foreach (var item in currentDeclaration.DeclarationLines)
                {
                    foreach (var file in item.Images)
                    {
                        // Image entries are file names inside the declarations cache folder; a
                        // name with no file there is skipped, not treated as a failure.
                        string localPath = Path.Combine(cacheFolder, file);
                        if (File.Exists(localPath))
                        {
                            // The first failed upload stops the send before the declaration is
                            // submitted; uploads already done stay done.
                            if (!await ApiClient.PostDeclarationLine(localPath))
                            {
                                await Application.Current.MainPage.DisplayAlert(AlbelioTranslations.AppResources.Send, "Het is niet gelukt, probeer het nog eens.", AlbelioTranslations.AppResources.Ok);
                                return;
                            }
                        }
                    }
                }
                ApiDeclaration apiDeclaration = await DeclarationService.Add(currentDeclaration);
                // With any other status, the declaration and the list stay as they are.
                if (apiDeclaration.SyncStatus == SyncStatus.Saved)
                {
                    await DeclarationHelper.WriteToFolder(currentDeclaration, null);

                    ApiDeclaration dec = await DeclarationHelper.GetOpenDeclaration(true);
                    currentDeclaration = dec;
                    await DeclarationHelper.WriteToFolder(currentDeclaration, "currentdeclaration");
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        declarationsListView.ItemsSource = null;
                        declarationsListView.ItemsSource = currentDeclaration.DeclarationLines;
                    });
                    await Application.Current.MainPage.DisplayAlert(AlbelioTranslations.AppResources.Send, "Het versturen is gelukt, bedankt!", AlbelioTranslations.AppResources.Ok);
                }
            }
        }
    }

    private void openLineButton_Pressed(object sender, EventArgs e)
    {
        if (currentDeclaration.DeclarationLines != null && currentDeclaration.DeclarationLines.Count > 0)
        {
            // The selected line is passed as the same object, so edits on the page change it
            // inside currentDeclaration.
            if (declarationsListView.SelectedItem != null)
            {
                var declarationLine = (ApiDeclarationLine)declarationsListView.SelectedItem;
                NewDeclarationPage? newPage = null;
                newPage = new NewDeclarationPage();
                newPage.ViewMode = ViewMode.Edit;
                newPage.Declaration = currentDeclaration;
                newPage.DeclarationLine = declarationLine;
                newPage.Disappearing += delegate
                {
                    DeclarationHelper.WriteToFolder(currentDeclaration, "currentdeclaration");
                };
                Navigation.PushAsync(newPage);
            }
        }
    }
}
