/*
 * Drives a sign-in screen. When the page shows, it loads the selectable languages in the
 * background and preselects one. When sign-in is tapped, it checks connectivity and logs in with
 * the chosen language's number, then stores the returned token and user details and broadcasts
 * "logged_in". The language picker is the shared state: sign-in won't proceed without a selection,
 * and both the login call and the stored language read from it. A separate handler asks the
 * session service to send a forgotten password for the entered username, and the back button is
 * swallowed.
 */
using Albelio.Solrimex.Mobile.Api;
using Albelio.Solrimex.Mobile.Services;
using Albelio.Solrimex.Mobile.Common;
using Albelio.Solrimex.Api;
using Albelio.Solrimex.Mobile.Helpers;

namespace Albelio.Solrimex.Mobile.Pages
{
    public partial class LoginPage : ContentPage
    {
        public LoginPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            // Loading runs off the UI thread, and picker updates are marshalled back to the main
            // thread because controls may only be touched there. OnAppearing returns before the
            // list arrives, so the picker can briefly be empty.
            Task.Run(async () =>
            {
                var languages = await LanguageService.All();
                if (languages != null)
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        languagePicker.ItemsSource = languages;
                        if (languages.Count > 0)
                        {
                            var currentCulture = DependencyService.Get<ILocalize>().GetCurrentCultureInfo();
                            var selectedLanguage = languagePicker.ItemsSource[0];
                            // Codes are compared in lowercase, so a device culture of "nl-BE"
                            // gives "nl" and matches an entry with ISO_code "NL". With no match,
                            // the first entry stays selected.
                            if (currentCulture != null && languages.Find(x => x.ISO_code.ToLower().Equals(currentCulture.TwoLetterISOLanguageName.ToLower())) != null)
                            {
                                selectedLanguage = languages.Find(x => x.ISO_code.ToLower().Equals(currentCulture.TwoLetterISOLanguageName.ToLower()));
                            }

                            languagePicker.SelectedItem = selectedLanguage;
                        }
                    });
                }
                else
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        // A null list from the service falls back to one Dutch entry with No 0, so
                        // a selection always exists and the guard in Handle_Clicked can pass.
                        languagePicker.ItemsSource = new List<ApiLanguage> { new ApiLanguage { Description = "Nederlands", ISO_code = "nl", Key = "0", No = 0 } };
                        languagePicker.SelectedItem = languagePicker.ItemsSource[0];
                    });
                }
            });


            base.OnAppearing();
        }

        async void Handle_Clicked(object sender, System.EventArgs e)
        {

            // Without this guard, reading No from a null selection in the login call would throw.
            if (languagePicker.SelectedItem == null)
            {
                Application.Current.MainPage.DisplayAlert(AlbelioTranslations.AppResources.Language, AlbelioTranslations.AppResources.ChooseYourLanguage, AlbelioTranslations.AppResources.Ok);
                return;
            }

            if (await ApiClient.IsConnectionAvailable())
            {
                // A null result counts as failed credentials and shows the LoginFailed alert.
                ApiAuthenticationResult loginResult = await SessionService.Login(this.usernameEntry.Text, this.passwordEntry.Text, ((ApiLanguage)this.languagePicker.SelectedItem).No);
                if (loginResult != null)
                {
                    LoginHelper.Save(loginResult);

                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        // The token goes both to preferences and to token.dat in app data. Any
                        // exception while writing the file is discarded, so login continues even
                        // if the file isn't written.
                        Preferences.Set("AuthToken", loginResult.Token);

                        try
                        {
                            System.IO.File.WriteAllText(FileSystem.AppDataDirectory + "/token.dat", loginResult.Token);
                        }
                        catch
                        {

                        }


                        // The name, language and phone are written only when their keys are
                        // absent, so a later login never overwrites values already stored.
                        if (!Preferences.ContainsKey("CurrentUserName"))
                        {
                            Preferences.Set("CurrentUserName", loginResult.Name);
                        }

                        if (!Preferences.ContainsKey("CurrentLanguage"))
                        {
                            Preferences.Set("CurrentLanguage", ((ApiLanguage)this.languagePicker.SelectedItem).ISO_code);
                        }

                        if (!string.IsNullOrWhiteSpace(loginResult.Phone) && !Preferences.ContainsKey("PhoneNumber"))
                        {
                            Preferences.Set("PhoneNumber", loginResult.Phone);
                        }

                        LoginHelper.Save(loginResult);

                        // The message is sent last, so subscribers on Application.Current see the
                        // token and preferences already stored.
                        MessagingCenter.Send(Application.Current, "logged_in");
                    });
                }
                else
                {
                    await DisplayAlert(AlbelioTranslations.AppResources.Login, AlbelioTranslations.AppResources.LoginFailed, AlbelioTranslations.AppResources.Ok);
                }
            }
            else
            {
                await DisplayAlert(AlbelioTranslations.AppResources.Login, AlbelioTranslations.AppResources.NoConnection, AlbelioTranslations.AppResources.Ok);
            }

        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the back press as handled, which keeps the user on this page.
            return true;
        }

        private async void lostpassword_Clicked(object sender, System.EventArgs e)
        {
            // IsNullOrEmpty lets a whitespace-only username through to the service. Only a truly
            // empty field shows the UsernameEmpty alert.
            if (!string.IsNullOrEmpty(this.usernameEntry.Text))
            {
                bool passwordSent = await SessionService.ForgotPassword(this.usernameEntry.Text);
                if (passwordSent)
                    MainThread.BeginInvokeOnMainThread(() => { DisplayAlert(AlbelioTranslations.AppResources.ForgotPassword, AlbelioTranslations.AppResources.PasswordHasBeenSent, AlbelioTranslations.AppResources.Ok); });
                else
                    MainThread.BeginInvokeOnMainThread(() => { DisplayAlert(AlbelioTranslations.AppResources.ForgotPassword, AlbelioTranslations.AppResources.PasswordHasNotBeenSent, AlbelioTranslations.AppResources.Ok); });
            }
            else
            {
                MainThread.BeginInvokeOnMainThread(() => { DisplayAlert(AlbelioTranslations.AppResources.Username, AlbelioTranslations.AppResources.UsernameEmpty, AlbelioTranslations.AppResources.Ok); });
            }
        }
    }
}
