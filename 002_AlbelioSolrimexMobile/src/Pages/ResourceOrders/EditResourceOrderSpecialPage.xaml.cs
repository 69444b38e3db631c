/*
 * Lets the user enter a special resource order line (a quantity, a description and an optional
 * picture) and adds it to the order when confirmed. The page is its own binding context, so the
 * XAML binds straight to the two bindable properties holding the order and the line. Confirming
 * checks the quantity and description, adds the line to the order's Lines unless it is already
 * there, and closes the modal. A taken or picked photo is copied into a cache folder named after
 * the order's GuidString and then rotated, and only its file name is stored on the line.
 * OnAppearing rebuilds the full path from that same folder to show an existing picture.
 */
using Albelio.Solrimex.Api;
using Albelio.Solrimex.Mobile.Interfaces;
using static AlbelioTranslations.AppResources;
using Microsoft.Maui.Storage;
using System.IO;
using Microsoft.Maui.Media;

namespace Albelio.Solrimex.Mobile.Pages.ResourceOrders;

public partial class EditResourceOrderSpecialPage : ContentPage
{
    public EditResourceOrderSpecialPage()
    {
        // Set before InitializeComponent so the XAML bindings resolve against this page's
        // properties as they are created.
        BindingContext = this;

        InitializeComponent();
    }

    /// <summary>
    /// The default objects keep the getters from returning null before real values are assigned.
    /// </summary>
    public static readonly BindableProperty ApiResourceOrderFullProperty = BindableProperty.Create(nameof(ApiResourceOrderFull), typeof(ApiResourceOrderFull), typeof(EditResourceOrderSpecialPage), new ApiResourceOrderFull());
    public static readonly BindableProperty ApiResourceLinesProperty = BindableProperty.Create(nameof(ApiResourceLines), typeof(ApiResourceLines), typeof(EditResourceOrderSpecialPage), new ApiResourceLines());

    /// <summary>
    /// Closes without adding the line to the order's Lines.
    /// </summary>
    private async void cancelPressed(object sender, EventArgs e)
    {
        await Navigation.PopModalAsync();
    }

    private async void addPressed(object sender, EventArgs e)
    {
        // A quantity of 0 or below shows the alert and keeps the page open so the user can correct
        // it.
        if (ApiResourceLines.Order_Quantity < 1)
        {
            await Application.Current.MainPage.DisplayAlert(Amount, AmountHigherThanZero, Ok);
            return;
        }

        if (string.IsNullOrWhiteSpace(ApiResourceLines.Special_Description))
        {
            await Application.Current.MainPage.DisplayAlert(Description, NoDescription, Ok);
            return;
        }

        // A line being edited is already in the list, so this check keeps it from being added a
        // second time.
        if (!ApiResourceOrderFull.Lines.Contains(ApiResourceLines))
        {
            ApiResourceOrderFull.Lines.Add(ApiResourceLines);
        }

        await Navigation.PopModalAsync();
    }

    public ApiResourceOrderFull ApiResourceOrderFull
    {
        get => (ApiResourceOrderFull)GetValue(ApiResourceOrderFullProperty);
        set => SetValue(ApiResourceOrderFullProperty, value);
    }

    public ApiResourceLines ApiResourceLines
    {
        get => (ApiResourceLines)GetValue(ApiResourceLinesProperty);
        set => SetValue(ApiResourceLinesProperty, value);
    }

    protected override void OnAppearing()
    {
        if (ApiResourceLines != null && !string.IsNullOrWhiteSpace(ApiResourceLines.Special_Picture_Path))
        {
            // The folder layout must match the one used when the photo is saved, because the line
            // holds only the file name.
            var resourceOrderImagePath = $"{FileSystem.AppDataDirectory}/AlbelioCache/resourceorders/{ApiResourceOrderFull.Order.GuidString}";
            // The source is cleared first so the control reloads the file rather than keeping the
            // previous source.
            image.Source = null;
            image.Source = ImageSource.FromFile(resourceOrderImagePath + "/" + ApiResourceLines.Special_Picture_Path);
        }
    }
    private async void takePhotoImageTapped(object sender, EventArgs e)
    {
        // The sheet returns the text of the chosen button, so Cancel or a dismissal matches
        // neither branch and nothing happens.
        var action = await DisplayActionSheet($"{Pictures}", Cancel, null, TakePhoto, ChooseFromLibrary);

        if (action == TakePhoto)
        {
            takePhotoImage();
        }
        if (action == ChooseFromLibrary)
        {
            choosePhotoImage();
        }
    }
    private async void takePhotoImage()
    {
        var resourceOrderImagePath = $"{FileSystem.AppDataDirectory}/AlbelioCache/resourceorders/{ApiResourceOrderFull.Order.GuidString}";
        // The "N" format gives 32 hex digits without hyphens, so each photo gets a new name and
        // never overwrites an earlier file.
        var imageFileName = $"{Guid.NewGuid().ToString("N")}.jpg";
        var localFilePath = Path.Combine(resourceOrderImagePath, imageFileName);

        // On devices without capture support the tap does nothing.
        if (MediaPicker.Default.IsCaptureSupported)
        {
            FileResult photo;
            try
            {
                photo = await MediaPicker.Default.CapturePhotoAsync();
            }
            catch (Exception)
            {
                // A denied permission or failed capture leaves the line's current picture as it was.
                return;
            }
            if (photo != null)
            {
                // save the file into local storage
                using Stream sourceStream = await photo.OpenReadAsync();
                using (FileStream localFileStream = File.OpenWrite(localFilePath))
                {
                    await sourceStream.CopyToAsync(localFileStream);
                }
                // The saved file is rotated in place before it is shown or referenced.
                DependencyService.Get<IImageRotationService>().Rotate(localFilePath);
            }
            else
            {
                return;
            }

            // Only the bare file name is stored, and OnAppearing joins it to the order folder.
            ApiResourceLines.Special_Picture_Path = imageFileName;
            // The image control is updated on the main thread after the awaited file work.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                image.Source = ImageSource.FromFile(localFilePath);
                GC.Collect();
            });
        }
    }
    private async void choosePhotoImage()
    {
        var resourceOrderImagePath = $"{FileSystem.AppDataDirectory}/AlbelioCache/resourceorders/{ApiResourceOrderFull.Order.GuidString}";
        var imageFileName = $"{Guid.NewGuid().ToString("N")}.jpg";
        var localFilePath = Path.Combine(resourceOrderImagePath, imageFileName);

        // A cancelled pick returns null, which leaves the line's current picture as it was.
        FileResult photo = await MediaPicker.Default.PickPhotoAsync();
        if (photo != null)
        {
            // save the file into local storage
            using Stream sourceStream = await photo.OpenReadAsync();
            using (FileStream localFileStream = File.OpenWrite(localFilePath))
            {
                await sourceStream.CopyToAsync(localFileStream);
            }
            DependencyService.Get<IImageRotationService>().Rotate(localFilePath);
        }
        else
        {
            return;
        }

        ApiResourceLines.Special_Picture_Path = imageFileName;
        MainThread.BeginInvokeOnMainThread(() =>
        {
            image.Source = ImageSource.FromFile(localFilePath);
            GC.Collect();
        });
    }
}
