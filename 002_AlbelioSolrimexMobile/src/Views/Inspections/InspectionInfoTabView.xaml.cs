using Albelio.Solrimex.Api;
using Albelio.Solrimex.Mobile.Controls;
using Albelio.Solrimex.Mobile.Interfaces;
using Albelio.Solrimex.Mobile.Models;
using Albelio.Solrimex.Mobile.Repositories;
using Albelio.Solrimex.Mobile.ViewModels;
using System;
using System.Runtime.CompilerServices;

namespace Albelio.Solrimex.Mobile.Views.Inspections;

/// <summary>
/// Contains the content of the information of an Inspection Line.
/// Reports a picture, an inspection categorie and a miscellaneous comment for the line
/// </summary>
public partial class InspectionInfoTabView : ContentView, IAlbelioPaginationPage
{
    public TransitDefViewModel Transit { get; set; }


    public InspectionInfoTabView()
    {
        InitializeComponent();
        commentEditor.TextChanged += delegate
        {
            if (this.InspectionLine != null)
                this.InspectionLine.Comment = commentEditor.Text;
        };
    }

    public event EventHandler toNextPage;

    /// <summary>
    /// Once a photo has been taken, and an inspection state is selected, the user may move on to the next page
    /// </summary>
    public bool IsValidForNextPage()
    {
        // A line whose status is "In orde" needs only the photo; the picker is hidden for it and
        // the comment is not required.
        if (TransitPicture != null && InspectionLine.Execution_Status == "In orde") return true;
        // Any other status needs the photo, a picked category and a comment that is not blank.
        return TransitPicture != null && statusPicker.SelectedItem != null && !string.IsNullOrWhiteSpace(InspectionLine.Comment);
    }

    /// <summary>
    /// Navigation towards the previous page is always possible, this info view is the first page.
    /// </summary>
    public bool IsValidForPrefPage()
    {
        return true;
    }

    /// <summary>
    /// Load the available Inspections categories from the repository
    /// </summary>
    public void OnAppearing()
    {
        statusPicker.ItemsSource = InspectionCategoryRepository.Instance.Categories;

        if (InspectionLine.Execution_Status == "In orde")
        {
            statusLabel.IsVisible = false;
            statusPicker.IsVisible = false;
            statusPicker.IsEnabled = false;


        }
        else
        {
            statusLabel.IsVisible = true;
            statusPicker.IsVisible = true;
            statusPicker.IsEnabled = true;
            // A handler is added on every call, so repeated appearances stack handlers that all
            // write the same code.
            statusPicker.SelectedIndexChanged += delegate
            {
                // The cast assumes the picker only holds InspectionCategory items from the
                // repository.
                this.InspectionLine.Inspection_Category = ((InspectionCategory)statusPicker.SelectedItem).Code;
            };
        }
    }

    public static readonly BindableProperty InspectionLineProperty = BindableProperty.Create("InspectionLine", typeof(InspectionLine), typeof(InspectionInfoTabView), defaultValue: new InspectionLine(), propertyChanged: null, defaultValueCreator: null, validateValue: null, defaultBindingMode: BindingMode.OneWay);

    public InspectionLine InspectionLine
    {
        get => (InspectionLine)GetValue(InspectionLineProperty);
        set => SetValue(InspectionLineProperty, value);
    }

    public TransitPicture TransitPicture
    {
        get;
        set;
    }



    private async void takePhoto_Clicked(object sender, EventArgs e)
    {
        RotationResult rotation = null;
        // Photos are grouped per location code under the app data folder.
        var destination = Microsoft.Maui.Storage.FileSystem.AppDataDirectory + "/AlbelioCache/" + Transit.Transit.Location_code + "/";
        // Brackets and hyphens are stripped from the transit code and a second-resolution
        // timestamp is added, e.g. "(AB-12)" at 14:03:05 gives
        // "AB12-20240101140305-INSPECTION.jpg".
        var imageFileName = strip(this.Transit.Transit.Code) + "-" + DateTime.Now.ToString("yyyyMMddHHmmss") + "-INSPECTION.jpg";
        var localFilePath = Path.Combine(destination, imageFileName);


        if (MediaPicker.IsCaptureSupported)
        {
            FileResult photo;
            try
            {
                photo = await MediaPicker.CapturePhotoAsync();
            }
            catch (Exception)
            {
                // A denied permission or failed capture leaves the view unchanged.
                return;
            }
            if (photo != null)
            {
                if (!Directory.Exists(destination))
                {
                    Directory.CreateDirectory(destination);
                }
                using (Stream sourceStream = await photo.OpenReadAsync())
                using (FileStream localFileStream = File.OpenWrite(localFilePath))
                {
                    await sourceStream.CopyToAsync(localFileStream);
                }
                // Rotation runs once the written file stream is closed, so it reads the whole file.
                rotation = DependencyService.Get<IImageRotationService>().Rotate(localFilePath);
            }
        }
        // A null result means no capture support, a cancelled capture or no rotation result, and
        // the view is left unchanged.
        if (rotation == null)
            return;
        // Only landscape photos are linked to the visit; a portrait photo stays on disk but gets
        // no record.
        if (rotation.IsLandscape)
        {
            // The first photo creates a record and adds it to the visit; a retake reuses the same
            // record and points it at the new file.
            if (TransitPicture == null)
            {
                this.TransitPicture = new TransitPicture()
                {
                    Document_Type = "INSPECTION",
                    File = imageFileName,
                    LocalGuid = Guid.NewGuid().ToString("N"),
                    Transit = Transit.Transit.Code,
                    Creation_Date = DateTime.Now,
                    RecordStatus = LocalRecordStatus.New,
                    SyncStatus = SyncStatus.New,
                    ServiceLocationNoFixed = Transit.Transit.Location_code,
                    IsCopied = false
                };
                this.Transit.Pictures.Add(TransitPicture);
            }
            else
            {
                TransitPicture.Creation_Date = DateTime.Now;
                TransitPicture.File = imageFileName;
                TransitPicture.IsCopied = false;
                // A retake of a photo already known outside local storage is marked as changed, and
                // one only stored locally as new, so a later sync sends the new file.
                if (TransitPicture.RecordStatus == LocalRecordStatus.LocalOnly)
                    TransitPicture.RecordStatus = LocalRecordStatus.New;
                if (TransitPicture.RecordStatus == LocalRecordStatus.InSync)
                    TransitPicture.RecordStatus = LocalRecordStatus.Edited;
            }
            // The preview is set on the main thread because the code after the awaits may not be
            // running there.
            MainThread.BeginInvokeOnMainThread(() => { picture.Source = ImageSource.FromFile(localFilePath); });
        }
        else
        {
            MainThread.BeginInvokeOnMainThread(() => { Microsoft.Maui.Controls.Application.Current.MainPage.DisplayAlert(AlbelioTranslations.AppResources.Horizontal, AlbelioTranslations.AppResources.PhotoNotHorizontal, AlbelioTranslations.AppResources.Ok); });
        }

    }

    private string strip(string v)
    {
        return v.Replace("(", "").Replace(")", "").Replace("-", "").Trim();
    }
}
