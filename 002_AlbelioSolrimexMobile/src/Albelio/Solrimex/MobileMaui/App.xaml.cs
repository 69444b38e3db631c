/*
 * Sets up the root application for one environment and customer. It merges that customer's
 * embedded style dictionary into the app resources, then shows either the workspace page or the
 * login page, depending on whether an "AuthToken" preference exists. After startup,
 * MessagingCenter messages drive navigation: they are subscribed in OnStart and OnResume and
 * unsubscribed in OnSleep, and each handler swaps MainPage on the main thread. Static state holds
 * the lazily built local database, wizard database, customer settings, cached authentication
 * result and one active environment handler, which receives the lifecycle calls only while it is
 * non-null.
 */
using Albelio.Solrimex.Api;
using Albelio.Solrimex.Mobile;
using Albelio.Solrimex.Mobile.Api;
using Albelio.Solrimex.Mobile.DB;
using Albelio.Solrimex.Mobile.Generic;
using Albelio.Solrimex.Mobile.Helpers;
using Albelio.Solrimex.Mobile.Init;
using Albelio.Solrimex.Mobile.Pages;
using Albelio.Solrimex.Mobile.Pages.Workspace;
using Albelio.Solrimex.Mobile.Repositories;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Storage;
using System.Net.Http;
using System.Reflection;
using Microsoft.Maui.Controls;
using Application = Microsoft.Maui.Controls.Application;

namespace Albelio.Solrimex.MobileMaui;

public partial class App : Microsoft.Maui.Controls.Application
{
    public AppEnvironment CurrentAppEnvironment;
    /// <summary>
    /// Static, and read by loadStyle and by the CustomerSettings getter; because the settings are
    /// cached on first read, changing this value afterwards does not rebuild them.
    /// </summary>
    public static AppCustomer CurrentCustomer;

    /// <summary>
    /// Built on first read of Database; ReopenDatabase sets it back to null so the next read builds
    /// a new one.
    /// </summary>
    private static LocalDatabase database;
    private static System.Net.Http.HttpClient httpInstance;
    /// <summary>
    /// Null while the login page is shown; set by "switch_environment" and cleared by "show_login"
    /// and logout.
    /// </summary>
    private static EnvironmentHandler environmentHandler;
    private static CustomerSettings customerSettings;
    private static WorkspacePage workspacePage;

    /// <summary>
    /// Null means the next read of CurrentAuthenticationResult calls LoginHelper.Load.
    /// </summary>
    private static ApiAuthenticationResult currentApiAuthenticationResult = null;
    /// <summary>
    /// Device-independent width written by MainActivity.OnCreate.
    /// </summary>
    public static double ScreenWidth;

    /// <summary>
    /// The one open wizard database; it is replaced when a different name is requested.
    /// </summary>
    private static WizardDatabase wizard;

    public App()
    {
        // The default constructor sets the Contruction environment and the Albelio customer.
        // loadStyle reads CurrentCustomer, so both must be set before startApp runs.
        CurrentAppEnvironment = AppEnvironment.Contruction;
        CurrentCustomer = AppCustomer.Albelio;

        startApp();
    }

    public App(AppEnvironment appEnvironment, AppCustomer appCustomer)
    {
        CurrentAppEnvironment = appEnvironment;
        CurrentCustomer = appCustomer;

        startApp();
    }

    /// <summary>
    /// Order matters: loadStyle merges into the Resources set up by InitializeComponent, and the
    /// start page is built only after the style and storage are ready.
    /// </summary>
    private void startApp()
    {
        InitializeComponent();
        loadStyle();
        StorageInit.Init();
        // A single WorkspacePage instance is kept, and every navigation back to the workspace
        // reuses it; a login replaces it, so its tiles follow the new user's rights.
        workspacePage = new WorkspacePage();
        // Only the presence of the key is checked, not whether the stored token is still valid.
        if (Preferences.ContainsKey("AuthToken"))
            MainPage = workspacePage;
        else
            MainPage = new LoginPage();
    }

    private void loadStyle()
    {
        // This takes the first manifest resource whose name contains the customer name plus
        // ".xaml", for example "Albelio.xaml". If nothing matches, appStyleFile is null and
        // opening the stream throws.
        var appStyleFile = GetType().Assembly.GetManifestResourceNames().ToList().FindAll(x => x.Contains("xaml"))
            .Find(x => x.Contains(CurrentCustomer + ".xaml"));
        var stream = GetType().GetTypeInfo().Assembly.GetManifestResourceStream(appStyleFile);
        var sr = new StreamReader(stream);
        var clientStyleXaml = sr.ReadToEnd();
        sr.Dispose();
        stream.Dispose();
        var dictionary = new ResourceDictionary();
        dictionary.LoadFromXaml(clientStyleXaml);
        Resources.MergedDictionaries.Add(dictionary);
    }

    protected override void OnStart()
    {
        Console.WriteLine("OnStart");
        subscribeOnMessageCenter();

        if (environmentHandler != null)
            environmentHandler.OnStart();
    }

    /// <summary>
    /// Each message subscribed in subscribeOnMessageCenter is removed here with the same subscriber
    /// and sender type, so the subscriptions added again in OnResume do not pile up into duplicate
    /// handlers.
    /// </summary>
    protected override void OnSleep()
    {
        Console.WriteLine("OnSleep");
        MessagingCenter.Unsubscribe<Microsoft.Maui.Controls.Application, AppEnvironment>(
            Microsoft.Maui.Controls.Application.Current, "switch_environment");
        MessagingCenter.Unsubscribe<Microsoft.Maui.Controls.Application>(Microsoft.Maui.Controls.Application.Current,
            "show_workspaces");
        MessagingCenter.Unsubscribe<Microsoft.Maui.Controls.ContentView>(Microsoft.Maui.Controls.Application.Current,
            "albelio_menu_pressed");
        MessagingCenter.Unsubscribe<Microsoft.Maui.Controls.Application>(Microsoft.Maui.Controls.Application.Current,
            "logged_in");
        MessagingCenter.Unsubscribe<Microsoft.Maui.Controls.Application>(Microsoft.Maui.Controls.Application.Current,
            "sync_button_pressed");
        MessagingCenter.Unsubscribe<Microsoft.Maui.Controls.Application>(Microsoft.Maui.Controls.Application.Current,
            "show_login");
        if (environmentHandler != null)
            environmentHandler.OnSleep();
    }

    protected override void OnResume()
    {
        Console.WriteLine("OnResume");
        subscribeOnMessageCenter();

        if (environmentHandler != null)
            environmentHandler.OnResume();
    }

    private void subscribeOnMessageCenter()
    {
        MessagingCenter.Subscribe<Microsoft.Maui.Controls.Application, AppEnvironment>(
            Microsoft.Maui.Controls.Application.Current, "switch_environment", (sender, env) =>
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    // Init may hand back the handler that is already active; only a different
                    // instance causes the old one to sleep and the new one to start.
                    var currentEnvironmentHandler = EnvironmentHandler.Init(env, this);

                    if (!ReferenceEquals(currentEnvironmentHandler, environmentHandler))
                    {
                        if (environmentHandler != null)
                            environmentHandler.OnSleep();
                        environmentHandler = currentEnvironmentHandler;

                        environmentHandler.OnStart();
                    }

                    // The page is replaced only when the handler supplies one, so a null initial
                    // page leaves the current page showing.
                    var page = environmentHandler.GetInitialPage();
                    if (page != null)
                        MainPage = page;
                });
            }, null);

        MessagingCenter.Subscribe<Microsoft.Maui.Controls.Application>(Microsoft.Maui.Controls.Application.Current,
            "show_workspaces", sender => { MainThread.BeginInvokeOnMainThread(() => { MainPage = workspacePage; }); },
            null);

        // Unlike the logout path in showAlbelioMenu, this leaves preferences and the database
        // untouched.
        MessagingCenter.Subscribe<Microsoft.Maui.Controls.Application>(Microsoft.Maui.Controls.Application.Current,
            "show_login", sender =>
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    if (environmentHandler != null)
                        environmentHandler.OnSleep();
                    environmentHandler = null;
                    MainPage = new LoginPage();
                    EnvironmentHandler.Clear();
                });
            }, null);

        MessagingCenter.Subscribe<Microsoft.Maui.Controls.ContentView>(Microsoft.Maui.Controls.Application.Current,
            "albelio_menu_pressed", obj => { MainThread.BeginInvokeOnMainThread(() => { MainPage = workspacePage; }); },
            null);

        // A new workspace page replaces the cached one, so later "show_workspaces" and menu
        // presses show this instance.
        MessagingCenter.Subscribe<Microsoft.Maui.Controls.Application>(Microsoft.Maui.Controls.Application.Current,
            "logged_in", sender => { MainThread.BeginInvokeOnMainThread(() => { MainPage = workspacePage = new WorkspacePage(); }); });

        MessagingCenter.Subscribe<Microsoft.Maui.Controls.Application>(Microsoft.Maui.Controls.Application.Current,
            "sync_button_pressed", sender =>
            {
                // Runs on the sending thread before the handler is notified on the main thread, so
                // the handler sees the reopened database.
                Database.ReOpen();

                MainThread.BeginInvokeOnMainThread(() =>
                {
                    if (environmentHandler != null)
                        environmentHandler.OnSyncPressed();
                });
            }, null);
    }

    /// <summary>
    /// On first read, and on the first read after ReopenDatabase, this also reads
    /// ApiClient.Instance into httpInstance before creating the LocalDatabase.
    /// </summary>
    public static LocalDatabase Database
    {
        get
        {
            if (database == null)
            {
                httpInstance = Mobile.Api.ApiClient.Instance;

                database = new LocalDatabase();
            }

            return database;
        }
    }

    /// <summary>
    /// Only drops the reference and does not close anything; logout closes the connection itself
    /// before calling this.
    /// </summary>
    public static void ReopenDatabase()
    {
        database = null;
    }

    /// <summary>
    /// For example, after WizardDatabase("a") a second call with "a" returns the same object, while
    /// a call with "b" closes and disposes the connection of "a" and opens a new database for "b".
    /// </summary>
    public static WizardDatabase WizardDatabase(string name)
    {
        if (wizard == null)
            wizard = new WizardDatabase(name);

        if (wizard.DbName != name)
        {
            wizard.Connection.Close();
            wizard.Connection.Dispose();
            wizard = null;
            wizard = new WizardDatabase(name);
        }

        return wizard;
    }

    public static CustomerSettings CustomerSettings
    {
        get
        {
            if (customerSettings == null)
                customerSettings = CustomerHandler.Create(CurrentCustomer);

            return customerSettings;
        }
    }

    /// <summary>
    /// While Load returns null, each read calls it again; assigning null, as logout does, forces a
    /// reload on the next read.
    /// </summary>
    public static ApiAuthenticationResult CurrentAuthenticationResult
    {
        get
        {
            if (currentApiAuthenticationResult == null)
                currentApiAuthenticationResult = LoginHelper.Load();

            return currentApiAuthenticationResult;
        }
        set => currentApiAuthenticationResult = value;
    }

    /// <summary>
    /// The "Workspace" choice is a fixed literal rather than a translation, so it is matched by
    /// that literal; Logout is refused while any open construction worksheets remain.
    /// </summary>
    private async void showAlbelioMenu()
    {
        var choices = new[] { AlbelioTranslations.AppResources.Logout, AlbelioTranslations.AppResources.AppVersion.Replace("{Version}", ServiceSettings.Version), "Workspace" };

        var action = await Microsoft.Maui.Controls.Application.Current.MainPage.DisplayActionSheet(AlbelioTranslations.AppResources.MakeYourChoice, AlbelioTranslations.AppResources.Cancel, null, choices);

        // A dismissed sheet can return null or the Cancel text; both leave the page unchanged.
        if (!string.IsNullOrEmpty(action) && action != AlbelioTranslations.AppResources.Cancel)
        {
            if (action == "Workspace")
                MessagingCenter.Send(Microsoft.Maui.Controls.Application.Current, "show_workspaces");
            else if (action == AlbelioTranslations.AppResources.Logout)
            {
                var worksheets = WorksheetRepository.FindOpenConstructionWorksheets();

                if (worksheets.Count == 0)
                {
                    var answer = await Microsoft.Maui.Controls.Application.Current.MainPage.DisplayAlert(AlbelioTranslations.AppResources.Remove, AlbelioTranslations.AppResources.LogoutQuestion, AlbelioTranslations.AppResources.Yes, AlbelioTranslations.AppResources.No);
                    if (answer)
                    {
                        Preferences.Clear();
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            // Steps run in this order: clear the cached login, close the
                            // connection, rebuild the local database, then null the reference so
                            // the next Database read opens a fresh one.
                            CurrentAuthenticationResult = null;
                            Database.Connection.Close();
                            Preferences.Clear();
                            LocalDatabase.Rebuild();
                            ReopenDatabase();
                            environmentHandler = null;

                            MainPage = new LoginPage();
                            EnvironmentHandler.Clear();
                        });
                    }
                }
                else
                    await Microsoft.Maui.Controls.Application.Current.MainPage.DisplayAlert(AlbelioTranslations.AppResources.Remove, AlbelioTranslations.AppResources.UnsentWorksheetsExist, AlbelioTranslations.AppResources.Ok);
            }
        }
    }

    /// <summary>
    /// Returns false for every page.
    /// </summary>
    public bool iAmOnTop(Page page)
    {
        return false;
    }
}
