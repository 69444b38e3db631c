/*
 * Shows one inspection line's status, remark and transit picture. On the first appearance with a
 * line set, it fills the labels, then on a background task makes a cache folder for the service
 * order, downloads the picture only if it is not already cached, and shows the local file. Transit
 * and InspectionLine must be set before OnAppearing is called.
 */
using Albelio.Solrimex.Mobile.Controls;
using Albelio.Solrimex.Mobile.Models;
using Albelio.Solrimex.Mobile.Services;
using Albelio.Solrimex.Mobile.ViewModels;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Storage;

namespace Albelio.Solrimex.Mobile.Views.Inspections;

public partial class TransitDefectTabView : ContentView, IAlbelioTabPage
{
    /// <summary>
    /// Set only once a line is present, so a call made before InspectionLine is assigned is retried
    /// on the next appearance.
    /// </summary>
    private bool appeared;

    public InspectionLine InspectionLine { get; set; }

    public TransitDefViewModel Transit { get; set; }

    public TransitDefectTabView()
    {
        InitializeComponent();
    }

    public void OnAppearing()
    {
        if (appeared)
            return;

        if (InspectionLine != null)
        {
            appeared = true;
            statusLabel.Text = InspectionLine.Execution_Status;
            remarkLabel.Text = InspectionLine.Comment;

            // get the remote picture file path
            Task.Run(async () =>
            {
                try
                {
                    // Cache is per service order, for example order X maps to AlbelioCache/X under
                    // the app data directory.
                    var folderPath = FileSystem.AppDataDirectory + "/AlbelioCache/" + Transit.Transit.Last_Service_Order_No;
                    if (!Directory.Exists(folderPath))
                    {
                        Directory.CreateDirectory(folderPath);
                    }

                    var filePath = Path.Combine(folderPath, InspectionLine.Transit_Picture_File);

                    // A cached file skips the download, so a picture is fetched once per service
                    // order folder.
                    if (!File.Exists(filePath))
                    {
                        await DownloadService.GetNavFile($"/ServiceLocaties/{Transit.Transit.Location_code}/Sparingen/{InspectionLine.Transit_Picture_File}", folderPath, false);
                    }

                    // The image source is set on the UI thread because this code runs on a pool
                    // thread.
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        picture.Source = filePath;
                    });
                }
                catch (Exception ex)
                {
                    // ignore
                }
            });
        }
    }
}
