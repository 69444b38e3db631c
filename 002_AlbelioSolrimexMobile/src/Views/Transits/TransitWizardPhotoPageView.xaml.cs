using Albelio.Solrimex.Mobile.Controls;
using Albelio.Solrimex.Mobile.Interfaces;
using Albelio.Solrimex.Mobile.Models;
using Albelio.Solrimex.Mobile.Services;
using Albelio.Solrimex.Mobile.ViewModels;
using AlbelioTranslations;
using System;
using System.Linq;

namespace Albelio.Solrimex.Mobile.Views.Transits;
using Api = Albelio.Solrimex.Api;

/// <summary>
/// A wizard step that takes the transit's photo of one document type ("BEFORE", "AFTER" or
/// "POSITIVE"). The newest photo of that type is shown large, older ones of the type below it.
/// </summary>
public partial class TransitWizardPhotoPageView : ContentView, IAlbelioPaginationPage
{
    public static readonly BindableProperty ButtonTitleProperty = BindableProperty.Create(nameof(ButtonTitle), typeof(string), typeof(TransitWizardPhotoPageView), AppResources.TakePhoto);

    private bool isAppeared;

    /// <summary>
    /// The photo a retake replaces. It is the newest photo of this document type, or the one just
    /// taken.
    /// </summary>
    private TransitPicture transitPicture;

    public event EventHandler toNextPage;

    public TransitWizardPhotoPageView()
    {
        // The view is its own binding context, so the button text binds to ButtonTitle.
        BindingContext = this;
        InitializeComponent();
    }

    public string ButtonTitle
    {
        get { return (string)GetValue(ButtonTitleProperty); }
        set { SetValue(ButtonTitleProperty, value); }
    }

    /// <summary>
    /// The document type given to every photo taken here. Its first letter also goes into the
    /// file name.
    /// </summary>
    public string DocumentType { get; set; } = "BEFORE";

    public WorksheetViewModel Worksheet { get; set; }

    public TransitInputViewModel TransitInputViewModel { get; set; }

    public bool IsValidForNextPage()
    {
        // A photo is not needed to move on. The hosts check the photos where they are required:
        // an AFTER photo before a transit is marked finished, and a POSITIVE photo before a
        // service is saved. The done page must stay reachable without an AFTER photo, so a
        // transit can still be marked as not finished.
        return true;
    }

    public bool IsValidForPrefPage()
    {
        return true;
    }

    public void OnAppearing()
    {
        // The setup runs only on the first appearance. The host pages call this again after a
        // modal closes, for example the enlarged photo, and the photos are already shown then.
        if (isAppeared)
        {
            return;
        }
        isAppeared = true;

        transitPicture = TransitInputViewModel.Pictures.FindAll(x => x.Document_Type == DocumentType).LastOrDefault();
        loadPictures();
    }

    /// <summary>
    /// Photos are kept per location under AlbelioCache, the folder the worksheet sync uploads
    /// them from.
    /// </summary>
    private string cacheFolder()
    {
        return FileSystem.AppDataDirectory + "/AlbelioCache/" + Worksheet.LocationCode;
    }

    private void loadPictures()
    {
        // The large view stays hidden until there is a photo, so no empty date label is shown.
        currentPhoto.IsVisible = transitPicture != null;
        if (transitPicture != null)
        {
            currentPhoto.StorageFolder = Worksheet.LocationCode;
            currentPhoto.LoadImage(transitPicture);
        }

        // The current photo is already shown large, so it is left out of the row below.
        allPicturesLayout.Children.Clear();
        foreach (TransitPicture picture in TransitInputViewModel.Pictures.FindAll(x => x.Document_Type == DocumentType && x != transitPicture))
        {
            var photoView = new PhotoElementView();
            photoView.StorageFolder = Worksheet.LocationCode;
            photoView.WidthRequest = 120;
            allPicturesLayout.Children.Add(photoView);
            photoView.LoadImage(picture);
        }
    }

    async void Handle_Clicked(object sender, EventArgs e)
    {
        // The button is disabled while a photo is being taken, so a second press cannot open the
        // camera twice.
        button.IsEnabled = false;
        try
        {
            await takePhoto();
        }
        catch (Exception ex)
        {
            ErrorService.Add("TransitWizardPhotoPageView, takePhoto", ex.ToString());
        }
        finally
        {
            button.IsEnabled = true;
        }
    }

    private async Task takePhoto()
    {
        bool addExtra = false;
        bool fromLibrary = false;

        if (transitPicture != null)
        {
            string action = await Application.Current.MainPage.DisplayActionSheet(ButtonTitle, AppResources.Cancel, null, AppResources.RetakeExistingPhoto, AppResources.AddExtraPhoto, AppResources.ChooseFromLibrary);
            // A dismissed sheet or Cancel stops here. Retake and choose from library both replace
            // the file of the current photo; add extra makes a new photo record.
            if (action == null || action == AppResources.Cancel)
            {
                return;
            }
            addExtra = action == AppResources.AddExtraPhoto;
            fromLibrary = action == AppResources.ChooseFromLibrary;
        }

        // The camera is used when the device has one, the library when the user asked for it.
        FileResult photo;
        if (!fromLibrary && MediaPicker.Default.IsCaptureSupported)
        {
            try
            {
                photo = await MediaPicker.Default.CapturePhotoAsync();
            }
            catch (Exception)
            {
                // A denied permission or failed capture leaves the pictures as they were.
                return;
            }
        }
        else
        {
            photo = await MediaPicker.Default.PickPhotoAsync();
        }

        if (photo == null)
        {
            return;
        }

        string localPath = cacheFolder();
        if (!Directory.Exists(localPath))
        {
            Directory.CreateDirectory(localPath);
        }
        // The name is the transit code without brackets, a yyyyMMddHHmmss timestamp, five hex
        // characters so photos taken in the same second stay distinct, and the first letter of the
        // document type. For example, code "(AB12)" gives "AB12-<timestamp>-<5 hex>-A.jpg" for an
        // AFTER photo.
        string imageFileName = strip(TransitInputViewModel.Transit.Code ?? "") + "-" + DateTime.Now.ToString("yyyyMMddHHmmss") + "-" + Guid.NewGuid().ToString("N").Substring(0, 5) + "-" + DocumentType.Substring(0, 1) + ".jpg";
        string localFilePath = Path.Combine(localPath, imageFileName);

        using (Stream sourceStream = await photo.OpenReadAsync())
        using (FileStream localFileStream = File.OpenWrite(localFilePath))
        {
            await sourceStream.CopyToAsync(localFileStream);
        }

        // The copy is turned upright, and only landscape photos become a record. A portrait file
        // stays on disk, but no record is added or changed.
        if (!DependencyService.Get<IImageRotationService>().Rotate(localFilePath).IsLandscape)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                Application.Current.MainPage.DisplayAlert(AppResources.Horizontal, AppResources.PhotoNotHorizontal, AppResources.Ok);
            });
            return;
        }

        if (transitPicture == null || addExtra)
        {
            // The worksheet save fills the keys, the worksheet number and the transit code again,
            // and stores the record because it is New.
            transitPicture = new TransitPicture()
            {
                Document_Type = DocumentType,
                File = imageFileName,
                LocalGuid = Guid.NewGuid().ToString("N"),
                GuidReference = TransitInputViewModel.Transit.LocalGuid,
                Transit = TransitInputViewModel.Transit.Code,
                ServiceLocationNoFixed = Worksheet.LocationCode,
                Creation_Date = DateTime.Now,
                RecordStatus = Api.LocalRecordStatus.New,
                SyncStatus = Api.SyncStatus.New,
                IsCopied = false
            };
            TransitInputViewModel.Pictures.Add(transitPicture);
        }
        else
        {
            transitPicture.Creation_Date = DateTime.Now;
            transitPicture.File = imageFileName;
            transitPicture.IsCopied = false;
            // A photo that was already stored is marked Updated so the new file is saved and
            // sent. A record that is still New stays New.
            if (transitPicture.RecordStatus == Api.LocalRecordStatus.Original)
            {
                transitPicture.RecordStatus = Api.LocalRecordStatus.Updated;
            }
        }

        MainThread.BeginInvokeOnMainThread(() =>
        {
            loadPictures();
        });
    }

    private string strip(string v)
    {
        // Brackets are removed so the code can be used in a file name.
        return v.Replace("(", "").Replace(")", "").Trim();
    }
}
