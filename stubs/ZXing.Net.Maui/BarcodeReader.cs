// Stand-in for the ZXing.Net.Maui package (assembly ZXing.Net.MAUI.Controls), which is not served: the builder
// extension the app calls at start, the camera view of the scanner page with its Options, IsTorchOn and
// BarcodesDetected, and the options and results types. The camera is a device: a host hands the view the code the
// camera would have read, with Detect(value), and the view raises BarcodesDetected with it.
using Microsoft.Maui.Controls;
using Microsoft.Maui.Hosting;

namespace ZXing.Net.Maui
{
    /// <summary>How the reader looks for codes. The value handed to Detect is taken as read.</summary>
    public class BarcodeReaderOptions
    {
        public bool AutoRotate { get; set; }
        public bool Multiple { get; set; }
    }

    /// <summary>One code that was read.</summary>
    public class BarcodeResult
    {
        public BarcodeResult(string value) => Value = value;

        public string Value { get; }
    }

    public class BarcodeDetectionEventArgs : EventArgs
    {
        public BarcodeDetectionEventArgs(BarcodeResult[] results) => Results = results;

        public BarcodeResult[] Results { get; }
    }
}

namespace ZXing.Net.Maui.Controls
{
    public static class MauiAppBuilderExtensions
    {
        /// <summary>Called once at start; there is no camera handler to register here.</summary>
        public static MauiAppBuilder UseBarcodeReader(this MauiAppBuilder builder)
        {
            ArgumentNullException.ThrowIfNull(builder);
            return builder;
        }
    }

    public class CameraBarcodeReaderView : View
    {
        public static readonly BindableProperty OptionsProperty = BindableProperty.Create(
            nameof(Options), typeof(BarcodeReaderOptions), typeof(CameraBarcodeReaderView),
            defaultValueCreator: _ => new BarcodeReaderOptions());

        public static readonly BindableProperty IsTorchOnProperty = BindableProperty.Create(
            nameof(IsTorchOn), typeof(bool), typeof(CameraBarcodeReaderView), false);

        public event EventHandler<BarcodeDetectionEventArgs> BarcodesDetected;

        public BarcodeReaderOptions Options
        {
            get => (BarcodeReaderOptions)GetValue(OptionsProperty);
            set => SetValue(OptionsProperty, value);
        }

        public bool IsTorchOn
        {
            get => (bool)GetValue(IsTorchOnProperty);
            set => SetValue(IsTorchOnProperty, value);
        }

        /// <summary>
        /// What the camera does when it reads a code: raises BarcodesDetected with one result holding
        /// <paramref name="value"/>. Returns false if nothing listens.
        /// </summary>
        public bool Detect(string value)
        {
            var handler = BarcodesDetected;
            if (handler == null)
                return false;
            handler(this, new BarcodeDetectionEventArgs(new[] { new BarcodeResult(value) }));
            return true;
        }
    }
}
