using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Albelio.Solrimex.Mobile.Zoom
{
    /// <summary>
    /// Position, size and transform of a zoomable view. The view writes its position and size
    /// here, and the page sets the size it wants; scale and anchor start at MAUI's defaults so an
    /// untouched view is shown as it is.
    /// </summary>
    public class TransformViewModel : INotifyPropertyChanged
    {
        private double viewX, viewY, viewWidth, viewHeight, translationX, translationY;
        private double scaleX = 1, scaleY = 1, anchorX = 0.5, anchorY = 0.5;

        public event PropertyChangedEventHandler PropertyChanged;

        public double ViewX { get => viewX; set => set(ref viewX, value); }
        public double ViewY { get => viewY; set => set(ref viewY, value); }
        public double ViewWidth { get => viewWidth; set => set(ref viewWidth, value); }
        public double ViewHeight { get => viewHeight; set => set(ref viewHeight, value); }
        public double ScaleX { get => scaleX; set => set(ref scaleX, value); }
        public double ScaleY { get => scaleY; set => set(ref scaleY, value); }
        public double TranslationX { get => translationX; set => set(ref translationX, value); }
        public double TranslationY { get => translationY; set => set(ref translationY, value); }
        public double AnchorX { get => anchorX; set => set(ref anchorX, value); }
        public double AnchorY { get => anchorY; set => set(ref anchorY, value); }

        private void set(ref double field, double value, [CallerMemberName] string propertyName = null)
        {
            if (field == value)
                return;
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
