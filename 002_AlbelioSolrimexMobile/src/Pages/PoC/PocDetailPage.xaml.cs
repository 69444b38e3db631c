/*
 * Shows one service order's details on a page. Assigning ApiServiceOrderFull stores the order in a
 * bindable property and fills the page's controls directly in the setter. Spec lines and
 * service-location spec lines have their nav links turned into markdown and are shown as formatted
 * text, with each location line added as a new label. Each attached file becomes a tappable label
 * that downloads the file into a per-order cache folder and opens it with the system launcher. The
 * close button pops the page, and tapping the phone value opens the dialer.
 */
using AutoMapper;
using Albelio.Solrimex.Api;
using Albelio.Solrimex.Mobile.Common;
using Albelio.Solrimex.Mobile.Controls;
using Albelio.Solrimex.Mobile.Helpers;
using Albelio.Solrimex.Mobile.Services;

namespace Albelio.Solrimex.Mobile.Pages.PoC;

public partial class PocDetailPage : ContentPage
{
    
    /// <summary>
    /// Backing store for ApiServiceOrderFull. The setter below calls SetValue, so a binding that
    /// sets the value would skip the control filling in that setter.
    /// </summary>
    public static readonly BindableProperty ApiServiceOrderFullProperty =
    BindableProperty.Create(
        propertyName: "ApiServiceOrderFull",
        returnType: typeof(ApiServiceOrderFull),
        declaringType: typeof(PocDetailPage));

    /// <summary>
    /// Set on first appearance so later OnAppearing calls return early.
    /// </summary>
    private bool isAppeared = false;
    
    public PocDetailPage()
    {
        InitializeComponent();
    }

    public ApiServiceOrderFull ApiServiceOrderFull
    {
        get { return (ApiServiceOrderFull)GetValue(ApiServiceOrderFullProperty); }
        set
        {
            SetValue(ApiServiceOrderFullProperty, value);
            OnPropertyChanged(nameof(ApiServiceOrderFull));

            projectKvv.ItemText = value.ServiceOrder.No;
            nameKvv.ItemText = value.ServiceOrder.Customer_Name;
            addressKvv.ItemText = value.ServiceOrder.Address;
            cityKvv.ItemText = value.ServiceOrder.City;
            contactNameKvv.ItemText = value.ServiceOrder.Contact_Name;
            contactPhoneKvv.ItemText = value.ServiceOrder.Phone_No;
            contactPhoneKvv.ClickableLink();
            employeeName.ItemText = value.ServiceOrder.Employee_Name;
            orderManagerName.ItemText = value.ServiceOrder.Order_Manager_Name;
            // The time is appended only when its hour is above zero, so a start time of 00:30 is
            // left out and only the date is shown.
            startingDate.ItemText = value.ServiceOrder.Starting_Date.ToString("dd-MM-yyyy") + " " + (value.ServiceOrder.Starting_Time.Hour > 0 ? value.ServiceOrder.Starting_Time.ToString("HH:mm") : "");
            // A year of 1900 or earlier is shown as an empty ending date.
            endingDate.ItemText = value.ServiceOrder.Ending_Date.Year > 1900 ? value.ServiceOrder.Ending_Date.ToString("dd-MM-yyyy") : "";
            // Divides hours by 8 and rounds to one decimal; 16 expected hours shows as "2.0".
            expectedHours.ItemText = Math.Round(value.ServiceOrder.Expected_Hours / 8, 1).ToString("###0.0");


            // Writes the converted text back into the order object before rendering it.
            value.SpecLines = MarkdownFormatter.ConvertNavLinkToMarkdownLink(value.SpecLines);
            

            workOrderSpecLines.FormattedText = MarkdownFormatter.GetFormattedString(value.SpecLines, 14);

            if (value.SLSpecLines != null)
            {
                foreach (var SLSpecLine in value.SLSpecLines)
                {
                    
                    var SLSpecLinelabel = new Microsoft.Maui.Controls.Label();
                    SLSpecLinelabel.Text = MarkdownFormatter.ConvertNavLinkToMarkdownLink(SLSpecLine.Description ?? "");
                    // Lines of type "Group" are shown in bold as headings.
                    SLSpecLinelabel.FontAttributes = SLSpecLine.Type == "Group" ? FontAttributes.Bold : FontAttributes.None;

                    if (!string.IsNullOrWhiteSpace(SLSpecLine.Value))
                    {
                        SLSpecLinelabel.Text += " " + MarkdownFormatter.ConvertNavLinkToMarkdownLink(SLSpecLine.Value ?? "");
                    }

                    // Builds the display from the combined description and value text.
                    SLSpecLinelabel.FormattedText = MarkdownFormatter.GetFormattedString(SLSpecLinelabel.Text, 14);
                    serviceLocationProperties.Children.Add(SLSpecLinelabel);
                }
            }

            

            if (value.Files != null)
            {
                foreach (var file in value.Files)
                {
                    var fileLabel = new MR.Gestures.Label();
                    // Shows only the last path segment, so "a/b/report.pdf" is listed as
                    // "report.pdf".
                    fileLabel.Text = file.Split('/').Last();
                    filesLayout.Children.Add(fileLabel);

                    fileLabel.Tapped += async (e, k) =>
                    {
                        // Downloads are cached in a folder named after the service order number.
                        var cacheDir = Microsoft.Maui.Storage.FileSystem.CacheDirectory + "/AlbelioCache/Workorders/" + value.ServiceOrder.No;

                        if (!Directory.Exists(cacheDir))
                        {
                            Directory.CreateDirectory(cacheDir);
                        }

                        var navFilePath = await DownloadService.GetNavFile(file, cacheDir, false);

                        Microsoft.Maui.Storage.FileBase FileObject = new Microsoft.Maui.Storage.ReadOnlyFile(navFilePath);
                        FileObject.FileName = navFilePath;
                        
                        // Open file
                        Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(() => {
                            // Launching is marshalled to the main thread, and the label text
                            // serves as the request title.
                            Microsoft.Maui.ApplicationModel.Launcher.OpenAsync(new Microsoft.Maui.ApplicationModel.OpenFileRequest(fileLabel.Text, FileObject));
                        });
                    };
                }
            }
        }
    }
    

    protected override void OnAppearing()
    {
        if (isAppeared) return;

        this.isAppeared = true;
    }

    private async void closeButton_Pressed(object sender, EventArgs e)
    {
        await this.Navigation.PopAsync(true);
    }

    private void ContactPhoneKvv_OnValueTapped(object sender, string e)
    {
        try
        {
            // Strips spaces and hyphens before dialing, so "012 345-67" is dialed as "01234567".
            // Any exception from the dialer is swallowed.
            Microsoft.Maui.ApplicationModel.Communication.PhoneDialer.Open(e.Replace(" ", "").Replace("-", ""));
        }
        catch
        {
            return;
        }
    }
}
