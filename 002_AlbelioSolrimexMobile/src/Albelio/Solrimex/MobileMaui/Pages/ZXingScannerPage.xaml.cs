/*
 * Runs a camera barcode scanner with auto-rotation, reading one barcode per detection. A button
 * toggles the torch. Each detection that has at least one result raises OnScanResult with the
 * first value cleaned by strip, and this page as the sender.
 */
using ZXing.Net.Maui;

namespace Albelio.Solrimex.MobileMaui.Pages;

public partial class ZXingScannerPage : ContentPage
{
    public event EventHandler<ScanResult> OnScanResult;
    public ZXingScannerPage()
    {
        InitializeComponent();

        cameraBarcodeReaderView.Options = new BarcodeReaderOptions
        {
            AutoRotate = true,
            Multiple = false
        };
    }

    private void CameraBarcodeReaderView_OnBarcodesDetected(object sender, BarcodeDetectionEventArgs e)
    {
        if (e.Results is {Length: > 0} && OnScanResult != null)
        {
            OnScanResult?.Invoke(this, new ScanResult { Text = strip(e.Results[0].Value) });
        }
    }

    private void Button_OnPressed(object sender, EventArgs e)
    {
        cameraBarcodeReaderView.IsTorchOn = !cameraBarcodeReaderView.IsTorchOn;
    }

    /// <summary>
    /// Null or whitespace gives ""; otherwise parentheses and line breaks are removed, so
    /// "(01)123\n" becomes "01123". A lone "\r" inside the text is kept, and Trim removes one only
    /// at the ends.
    /// </summary>
    private string strip(string v)
    {
        if (string.IsNullOrWhiteSpace(v))
            return "";

        return v.Replace("(", "").Replace(")", "").Replace("\r\n", "").Replace("\n", "").Trim();
    }
}

public class ScanResult
{
    public string Text { get; set; }
}
