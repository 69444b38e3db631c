/*
 * Shows a grouped transit list in a modal page; the caller sets GroupedTransits beforehand and
 * reads SelectedTransit after the page closes.
 */
using Albelio.Solrimex.Mobile.Common;
using Albelio.Solrimex.Mobile.Models;

namespace Albelio.Solrimex.Mobile.Pages;

public partial class SelectTransitPage : ContentPage
{
    public TransitDef SelectedTransit { get; set; }
    public List<GroupedTransits> GroupedTransits { get; set; }

    public SelectTransitPage()
    {
        InitializeComponent();

        this.facilitiesListView.ItemSelected += (sender, e) =>
        {
            SelectedTransit = (TransitDef)this.facilitiesListView.SelectedItem;
            //Gestion au bouton.
        };
    }

    protected override void OnAppearing()
    {
        // The list is bound on each appearance, so GroupedTransits must be set before the page is
        // shown.
        facilitiesListView.ItemsSource = GroupedTransits;
    }

    void Handle_Clicked_1(object sender, System.EventArgs e)
    {
        // Clearing the selection before closing leaves the caller with null.
        SelectedTransit = null;
        //On ne fait pas ressortir ce composant.
        Navigation.PopModalAsync(false);
    }

    /// <summary>
    /// Closes but keeps the last item picked in the list.
    /// </summary>
    void Handle_Clicked(object sender, System.EventArgs e)
    {
        //On ne fait pas ressortir ce composant.
        Navigation.PopModalAsync(false);
    }
}
