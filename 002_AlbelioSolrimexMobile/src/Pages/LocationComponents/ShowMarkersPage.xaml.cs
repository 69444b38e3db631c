/*
 * Shows a list of markers in a modal page and records which one the user picks. Markers must be
 * set before the page first appears. Selection goes into SelectedMarker, and both buttons set
 * CanClose before closing. Tapping a marker's image opens its photo in a further modal page.
 */
using Albelio.Solrimex.Mobile.Common;
using Albelio.Solrimex.Mobile.ViewModels;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Platform;
using Microsoft.Maui.Storage;
using Microsoft.Maui.Controls.Xaml;

namespace Albelio.Solrimex.Mobile.Pages.LocationComponents;

public partial class ShowMarkersPage : ContentPage
{
    /// <summary>
    /// Guards OnAppearing so the list is bound only on the first appearance.
    /// </summary>
    private bool appeared = false;

    public ShowMarkersPage()
    {
        this.BindingContext = this;

        this.InitializeComponent();
    }

    public List<ExtendedMarkerViewModel> Markers { get; set; }
    public bool CanClose { get; set; } = false;
    public ExtendedMarkerViewModel SelectedMarker { get; set; } = null;

    protected override void OnAppearing()
    {
        if (this.appeared)
        {
            return;
        }
        this.appeared = true;

        // Markers is read only here, so assigning it after the first appearance doesn't change the
        // list.
        this.listView.ItemsSource = this.Markers;
    }

    private void listView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
    {
        this.SelectedMarker = (ExtendedMarkerViewModel)e.SelectedItem;
    }

    private void listView_ItemTapped(object sender, ItemTappedEventArgs e)
    {

    }

    private void cancelButton_Pressed(object sender, EventArgs e)
    {
        this.CanClose = true;
        // Clearing the selection leaves SelectedMarker null after a cancel.
        this.SelectedMarker = null;
        this.Navigation.PopModalAsync();
    }

    private void openButton_Pressed(object sender, EventArgs e)
    {
        this.CanClose = true;

        // With nothing selected the page stays open, though CanClose is already true.
        if (this.SelectedMarker != null)
        {
            this.Navigation.PopModalAsync();
        }
    }

    private async void ImageTapGestureRecognizer_Tapped(object sender, EventArgs e)
    {
        Console.WriteLine(sender);
        var photoPage = new LargePhotoPage();
        // Reaches the marker through the tapped image's parent binding context; a sender that
        // isn't an Image makes the cast throw.
        photoPage.PhotoPath = ((ExtendedMarkerViewModel)((Image)sender).Parent.BindingContext).Image;
        await Navigation.PushModalAsync(photoPage,true);
    }
}
