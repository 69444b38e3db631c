namespace Albelio.Solrimex.Mobile.Pages;

using System.Threading.Tasks;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

/// <summary>
/// The large photo page.
/// </summary>
[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class LargePhotoPage : ContentPage
{
    /// <summary>
    /// Initializes a new instance of the <see cref="LargePhotoPage"/> class.
    /// </summary>
    public LargePhotoPage()
    {
        this.InitializeComponent();
    }

    /// <summary>
    /// Gets or sets the path to the photo to show.
    /// </summary>
    public string PhotoPath { get; set; } = string.Empty;

    /// <summary>
    /// Occurs when the page is shown.
    /// </summary>
    protected override void OnAppearing()
    {
        // An empty or whitespace path leaves the image blank.
        if (!string.IsNullOrWhiteSpace(this.PhotoPath))
        {
            Task.Factory.StartNew(async () =>
            {
                await Task.Delay(100);
                // The delay's continuation runs off the UI thread, so the image source is set on
                // the main thread.
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    this.image.Source = this.PhotoPath;
                });
            });
        }
    }

    private void Handle_Clicked(object sender, System.EventArgs e)
    {
        // Dismisses the page as a modal; the pop isn't awaited.
        _ = this.Navigation.PopModalAsync();
    }
}
