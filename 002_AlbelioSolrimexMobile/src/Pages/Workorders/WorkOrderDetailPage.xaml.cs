/*
 * Shows one work order's details on a page: assigning ApiWorkOrder fills labels, builds one label
 * per spec line and one tappable label per file. Tapping a file label downloads that file into a
 * per-work-order cache folder and opens it with the system launcher. The page calls
 * AsbestosHelper.ShowWarning with the spec lines once, after its first appearance, and offers
 * close and phone-dial handlers.
 */
using Albelio.Solrimex.Api;
using Albelio.Solrimex.Mobile.Helpers;
using Albelio.Solrimex.Mobile.Services;

namespace Albelio.Solrimex.Mobile.Pages.Workorders;

public partial class WorkOrderDetailPage : ContentPage
{
    /// <summary>
    /// Created with no default value, so the getter returns null until a work order is assigned.
    /// </summary>
    public static readonly BindableProperty ApiWorkOrderProperty =
        BindableProperty.Create(nameof(ApiWorkOrder), typeof(ApiWorkOrder), typeof(WorkOrderDetailPage));

    /// <summary>
    /// Keeps the warning to the first OnAppearing of this page instance, even when the page
    /// reappears after a pushed page is popped.
    /// </summary>
    private bool isAppeared = false;

    public WorkOrderDetailPage()
    {
        // Set before InitializeComponent so bindings in the XAML resolve against this page's
        // properties.
        BindingContext = this;

        InitializeComponent();
    }

    protected override void OnAppearing()
    {
        if (isAppeared)
            return;
        isAppeared = true;

        // Waits half a second on a pool thread, then dispatches the call back to the main thread.
        Task.Run(async () =>
        {
            await Task.Delay(500);
            MainThread.BeginInvokeOnMainThread(() =>
            {
                AsbestosHelper.ShowWarning(ApiWorkOrder.SLSpecLines);
            });
        });
    }

    public ApiWorkOrder ApiWorkOrder
    {
        get => (ApiWorkOrder)GetValue(ApiWorkOrderProperty);
        // The controls are filled only when this CLR setter runs; a binding that sets
        // ApiWorkOrderProperty through SetValue skips this code.
        set
        {
            SetValue(ApiWorkOrderProperty, value);

            OnPropertyChanged(nameof(ApiWorkOrder));

            projectKvv.ItemText = value.Source_No;
            nameKvv.ItemText = value.ServiceOrder.Customer_Name;
            addressKvv.ItemText = value.ServiceOrder.Address;
            cityKvv.ItemText = value.ServiceOrder.City;
            contactNameKvv.ItemText = value.ServiceOrder.Contact_Name;
            contactPhoneKvv.ItemText = value.ServiceOrder.Phone_No;
            contactPhoneKvv.ClickableLink();

            employeeName.ItemText = value.ServiceOrder.Employee_Name;
            orderManagerName.ItemText = value.ServiceOrder.Order_Manager_Name;
            // The time is added only when its hour is above zero, so 00:45 shows the date alone.
            startingDate.ItemText = $"{value.ServiceOrder.Starting_Date:dd-MM-yyyy} {(value.ServiceOrder.Starting_Time.Hour > 0 ? value.ServiceOrder.Starting_Time.ToString("HH:mm") : "")}";
            // Dates in 1900 or earlier leave the field blank.
            endingDate.ItemText = value.ServiceOrder.Ending_Date.Year > 1900 ? $"{value.ServiceOrder.Ending_Date:dd-MM-yyyy}" : "";
            // Divides the hours by 8 and keeps one decimal; the format always shows a digit on
            // each side of the point, so 3 shows as "3.0".
            expectedHours.ItemText = $"{Math.Round(value.ServiceOrder.Expected_Hours / 8, 1):###0.0}";

            // Writes the converted text back, so the caller's work order object is changed.
            value.SpecLines = MarkdownFormatter.ConvertNavLinkToMarkdownLink(value.SpecLines);
            workOrderSpecLines.FormattedText = MarkdownFormatter.GetFormattedString(value.SpecLines, defaultFontSize: 14);


            if (value.SLSpecLines != null)
            {
                foreach (var specLine in value.SLSpecLines)
                {
                    var label = new Label();
                    // Group lines are bold, and a non-blank value is appended after a space.
                    label.Text = MarkdownFormatter.ConvertNavLinkToMarkdownLink(specLine.Description ?? "");
                    label.FontAttributes = specLine.Type == "Group" ? FontAttributes.Bold : FontAttributes.None;

                    if (!string.IsNullOrWhiteSpace(specLine.Value))
                    {
                        label.Text += $" {MarkdownFormatter.ConvertNavLinkToMarkdownLink(specLine.Value ?? "")}";
                    }

                    label.FormattedText = MarkdownFormatter.GetFormattedString(label.Text, defaultFontSize: 14);

                    serviceLocationProperties.Children.Add(label);
                }
            }


            if (value.Files != null)
            {
                foreach (var file in value.Files)
                {
                    // Shows only the last segment after '/', so "a/b/report.pdf" shows
                    // "report.pdf"; a path with no '/' is shown whole.
                    var fileName = file.Split('/').Last();
                    MR.Gestures.Label fileLabel = new MR.Gestures.Label();
                    fileLabel.Text = fileName;

                    filesLayout.Children.Add(fileLabel);

                    fileLabel.Tapped += async (object e, MR.Gestures.TapEventArgs k) =>
                    {
                        // The folder is created if needed before the download writes into it.
                        var localPath = FileSystem.CacheDirectory + "/AlbelioCache/Workorders/" + value.No;
                        if (!Directory.Exists(localPath))
                        {
                            Directory.CreateDirectory(localPath);
                        }

                        var localFile = await DownloadService.GetNavFile(file, localPath, false);


                        FileBase fileToView;
                        fileToView = new ReadOnlyFile(localFile);
                        fileToView.FileName = localFile;

                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            Launcher.OpenAsync(new OpenFileRequest(fileLabel.Text, fileToView));
                        });

                    };
                }
            }
        }
    }

    private async void closeButton_Pressed(object sender, EventArgs e)
    {
        await Navigation.PopAsync();
    }

    private void ContactPhoneKvv_OnValueTapped(object sender, string e)
    {
        try
        {
            // Strips spaces and hyphens, so "06 12-34" dials "061234"; any exception from the
            // dialer is swallowed.
            PhoneDialer.Open(e.Replace(" ", "").Replace("-", ""));
        }
        catch
        {
        }
    }
}
