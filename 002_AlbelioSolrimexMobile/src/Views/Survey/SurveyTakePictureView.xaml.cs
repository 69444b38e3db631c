/*
 * Shows one survey page where the user takes or picks a landscape photo for a transit, stores it
 * in the worksheet's local folder and records it in the view model's picture list. OnAppearing
 * restores the saved time, the comment and the newest picture of this page's document type, and
 * downloads that picture's file if it is not stored locally. Handle_Clicked gets a new photo,
 * copies it to a uniquely named file and then either replaces the current picture record or adds a
 * new one. Both methods read TransitInputViewModel and Worksheet, so the host page assigns these
 * first. The time picker handler writes the picked time back into Transit.Hours as minutes.
 */
using Albelio.Solrimex.Mobile.Controls;
using Albelio.Solrimex.Mobile.Helpers;
using Albelio.Solrimex.Mobile.Interfaces;
using Albelio.Solrimex.Mobile.Models;
using Albelio.Solrimex.Mobile.Services;
using Albelio.Solrimex.Mobile.ViewModels;
using AlbelioTranslations;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Media;
using System.ComponentModel;
using System.Drawing;
using System.Threading.Tasks;

namespace Albelio.Solrimex.Mobile.Views.Survey;
using Api = Albelio.Solrimex.Api;

public partial class SurveyTakePictureView : ContentView, IAlbelioPaginationPage
{
    /// <summary>
    /// Created once for each view instance and stored as LocalGuid on every picture record this
    /// instance creates.
    /// </summary>
    private string guid;
    /// <summary>
    /// Filters TransitInputViewModel.Pictures to this page's pictures, and its first letter ("B")
    /// is the suffix of each new file name.
    /// </summary>
    private string documentType = "BEFORE";
    /// <summary>
    /// Makes OnAppearing restore state only once, so later appearances keep the user's edits.
    /// </summary>
    private bool isAppeared;

    public event EventHandler toNextPage;

    public SurveyTakePictureView()
    {
        BindingContext = this;
        InitializeComponent();
        guid = Guid.NewGuid().ToString();
    }

    public TransitPicture? TransitPicture { get; set; }

    public bool IsValidForNextPage()
    {
        // Needs both a current picture and at least one listed picture of this type. After an
        // extra photo is rejected as portrait, TransitPicture stays null and the page is blocked
        // even though older pictures are listed.
        return TransitPicture != null && TransitInputViewModel.Pictures.FindAll(x => x.Document_Type == documentType).Count > 0;
    }

    public bool IsValidForPrefPage()
    {
        return true;
    }

    public void OnAppearing()
    {
        if (isAppeared)
        {
            return;
        }
        isAppeared = true;
        if (TransitInputViewModel != null)
        {
            // Hours holds minutes, the same unit timePicker_PropertyChanged writes, so a value of
            // 90 shows as 1:30.
            timePicker.Time = TimeSpan.FromMinutes((double)TransitInputViewModel.Transit.Hours);
            commentEditor.Text = TransitInputViewModel.Transit.Comment ?? "";
        }
        // The last matching entry, which is the most recently added one, becomes the current
        // picture.
        TransitPicture? picture = TransitInputViewModel.Pictures.FindAll(x => x.Document_Type == documentType).LastOrDefault();

        if (picture != null)
        {
            TransitPicture = picture;
            // The download runs off the UI thread, and only the Image source assignment is posted
            // back to the main thread.
            Task.Run(async () =>
            {
                try
                {
                    // Uses the worksheet's own local path when it is set, and otherwise a cache
                    // folder named after the location code.
                    string localPath = FileSystem.AppDataDirectory + (!string.IsNullOrWhiteSpace(Worksheet.LocalWorksheetPath) ? Worksheet.LocalWorksheetPath : "/AlbelioCache/" + Worksheet.LocationCode);
                    if (!Directory.Exists(localPath))
                    {
                        Directory.CreateDirectory(localPath);
                    }
                    string filePath = Path.Combine(localPath, picture.File);
                    if (!File.Exists(filePath))
                    {
                        // Only files that are missing locally are fetched, from the location's
                        // Sparingen folder on the server.
                        await DownloadService.GetNavFile("/ServiceLocaties/" + Worksheet.LocationCode + "/Sparingen/" + picture.File, localPath, false);
                    }
                    MainThread.BeginInvokeOnMainThread(() => image.Source = filePath);

                }
                catch (Exception ex)
                {
                }
            });
        }
    }

    public TransitInputViewModel TransitInputViewModel { get; set; } = null!;
    public WorksheetViewModel Worksheet { get; set; }

    /// <summary>
    /// Rebuilds the strip of this type's other pictures and leaves out the current file. Clearing
    /// the children first stops repeated calls from adding duplicate images.
    /// </summary>
    private void loadMoreImages()
    {
        List<TransitPicture> pictures = TransitInputViewModel.Pictures.FindAll(x => x.Document_Type == documentType);
        if (TransitPicture != null)
        {
            pictures = pictures.FindAll(x => x.File != TransitPicture.File);
        }
        string imageFolder = FileSystem.AppDataDirectory + "/" + (!string.IsNullOrWhiteSpace(Worksheet.LocalWorksheetPath) ? Worksheet.LocalWorksheetPath : "AlbelioCache/" + Worksheet.LocationCode);

        allPicturesLayout.Children.Clear();
        foreach (TransitPicture picture in pictures)
        {
            Microsoft.Maui.Controls.Image img = new Microsoft.Maui.Controls.Image();
            img.Source = imageFolder + "/" + picture.File;
            allPicturesLayout.Children.Add(img);
        }
    }

    async void Handle_Clicked(object sender, System.EventArgs e)
    {
        string? action = null;
        bool addExtraPhoto = false;
        if (TransitPicture != null)
        {
            // The choice sheet only appears once a picture exists, so a first photo goes straight
            // to the picker. Cancel or dismissing the sheet (null) leaves everything unchanged.
            action = await Application.Current.MainPage.DisplayActionSheet(AppResources.TakePhoto, AppResources.Cancel, null, AppResources.RetakeExistingPhoto, AppResources.AddExtraPhoto, AppResources.ChooseFromLibrary);
            if (action != null)
            {
                if (action == AppResources.AddExtraPhoto)
                {
                    addExtraPhoto = true;
                }
                else if (action == AppResources.Cancel)
                {
                    return;
                }
            }
            else
            {
                return;
            }
        }
        string localPath = FileSystem.AppDataDirectory + "/" + (!string.IsNullOrWhiteSpace(Worksheet.LocalWorksheetPath) ? Worksheet.LocalWorksheetPath : "AlbelioCache/" + Worksheet.LocationCode);
        // Example: transit code "(A7)" gives "A7-<yyyyMMddHHmmss>-<5 hex chars>-B.jpg". The GUID
        // fragment keeps two photos taken in the same second apart.
        string imageFileName = strip(TransitInputViewModel.Transit.Code) + "-" + DateTime.Now.ToString("yyyyMMddHHmmss") + "-" + (Guid.NewGuid().ToString("N").Substring(0, 5)) + "-" + documentType.Substring(0, 1) + ".jpg";
        string localFilePath = Path.Combine(localPath, imageFileName);
        FileResult photo;
        try
        {
            // The library is used when chosen or when the device cannot capture. Both retake and
            // extra photo use the camera.
            photo = (action == AppResources.ChooseFromLibrary || !MediaPicker.Default.IsCaptureSupported)
                ? await MediaPicker.Default.PickPhotoAsync()
                : await MediaPicker.Default.CapturePhotoAsync();
        }
        catch (Exception)
        {
            // A denied permission or failed capture leaves the current picture as it was.
            return;
        }

        if (photo != null)
        {
            // For an extra photo, clearing the current picture makes the landscape branch create a
            // new record, and the previous image moves into the strip.
            if (addExtraPhoto)
            {
                TransitPicture = null;
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    loadMoreImages();
                    image.Source = null;
                });
            }
            // The picked photo is copied into the app folder so the record refers to a local file
            // name.
            using (Stream sourceStream = await photo.OpenReadAsync())
            using (FileStream localFileStream = System.IO.File.OpenWrite(localFilePath))
            {
                await sourceStream.CopyToAsync(localFileStream);
            }
            DependencyService.Get<IImageRotationService>().Rotate(localFilePath);
        }
        else
        {
            return;
        }

        // The rotation service's result decides acceptance, and only landscape photos are
        // recorded.
        if (DependencyService.Get<IImageRotationService>().Rotate(localFilePath).IsLandscape)
        {
            if (TransitPicture == null)
            {
                // New records start as Inserted and NotSynced with IsCopied false, which marks
                // them for upload.
                TransitPicture = new TransitPicture()
                {
                    Document_Type = documentType,
                    File = imageFileName,
                    LocalGuid = guid,
                    Transit = TransitInputViewModel.Transit.Code,
                    Creation_Date = DateTime.Now,
                    RecordStatus = Api.LocalRecordStatus.Inserted,
                    SyncStatus = Api.SyncStatus.NotSynced,
                    IsCopied = false
                };
                TransitInputViewModel.Pictures.Add(TransitPicture);
            }
            else
            {
                // A retake reuses the record with the new file name. NotChanged becomes Modified
                // and DeleteRejected becomes Inserted, while other statuses are kept.
                TransitPicture.Creation_Date = DateTime.Now;
                TransitPicture.File = imageFileName;
                TransitPicture.IsCopied = false;
                if (TransitPicture.RecordStatus == Api.LocalRecordStatus.NotChanged)
                {
                    TransitPicture.RecordStatus = Api.LocalRecordStatus.Modified;
                }
                if (TransitPicture.RecordStatus == Api.LocalRecordStatus.DeleteRejected)
                {
                    TransitPicture.RecordStatus = Api.LocalRecordStatus.Inserted;
                }
            }

            MainThread.BeginInvokeOnMainThread(() =>
            {
                // Only dynamic worksheets are saved at once after a picture change.
                if (Worksheet.Worksheet.WorksheetType == Api.WorksheetType.DYNAMIC)
                {
                    SurveyHelper.SaveWorksheet(Worksheet);
                }
                image.Source = ImageSource.FromFile(localFilePath);
            });
        }
        else
        {
            // For a portrait photo, the record and the displayed image stay as they were, although
            // the copied file remains on disk.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                Application.Current.MainPage.DisplayAlert(AppResources.Horizontal, AppResources.PhotoNotHorizontal, AppResources.Ok);
            });
        }
    }

    private string strip(string v)
    {
        // Removes parentheses and outer spaces, for example " (A7) " becomes "A7", so the code is
        // usable in a file name.
        return v.Replace("(", "").Replace(")", "").Trim();
    }

    private void timePicker_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == "Time")
        {
            // Stores the time of day as total minutes, for example 1:30 becomes 90, which
            // OnAppearing reads back with FromMinutes.
            TransitInputViewModel.Transit.Hours = (decimal)((TimePicker)sender).Time.Value.TotalMinutes;
        }
    }
}
