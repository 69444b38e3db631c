/*
 * Shows the lines of all sent declarations in one list and opens a selected line in a view-only
 * declaration page. OnAppearing loads and flattens the declarations on a background thread and
 * then binds the result on the main thread, so the open button can only act after that load has
 * filled allLines.
 */
using Albelio.Solrimex.Api;
using Albelio.Solrimex.Mobile.Common;
using Albelio.Solrimex.Mobile.Controls;
using Albelio.Solrimex.Mobile.Helpers;
using Albelio.Solrimex.Mobile.Pages.Declarations;
using Microsoft.Maui.ApplicationModel;

namespace Albelio.Solrimex.Mobile.Views.Declarations
{ 
    public partial class SendDeclarationsView : ContentView, IAlbelioTabPage
    {
        /// <summary>
        /// Holds the flattened lines of every sent declaration and stays null until OnAppearing's
        /// background work assigns it.
        /// </summary>
        List<ApiDeclarationLine> allLines;
        public SendDeclarationsView()
        {
            InitializeComponent();
        }        

        public void OnAppearing()
        {
            // The load runs off the UI thread, so any change to the list view must be sent back to
            // the main thread.
            Task.Run(() =>
            {
                var declarations = DeclarationHelper.GetSendDeclarations();

                allLines = declarations.SelectMany(x => x.DeclarationLines).ToList();

                MainThread.BeginInvokeOnMainThread(() =>
                {
                    // Setting the source to null before assigning the new list makes the list view
                    // drop its old items and rebind.
                    declarationsListView.ItemsSource = null;
                    declarationsListView.ItemsSource = allLines;
                });
            });
        }

        private void openSelectedLine()
        {
            // Nothing happens when no lines are loaded or no item is selected.
            if (allLines != null && allLines.Count > 0)
            {
                if (declarationsListView.SelectedItem != null)
                {
                    var line = (ApiDeclarationLine)declarationsListView.SelectedItem;
                    var page = new NewDeclarationPage();
                    page.ViewMode = ViewMode.ViewOnly;
                    page.DeclarationLine = line;
                    // The push is not awaited, so openSelectedLine returns before navigation
                    // finishes.
                    Navigation.PushAsync(page);
                }
            }
        }

        private void openLineButton_Pressed(object sender, EventArgs e)
        {
            openSelectedLine();
        }
    }
}
