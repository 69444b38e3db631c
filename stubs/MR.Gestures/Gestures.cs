// Stand-in for the MR.Gestures package, which is not served: the builder extension the app calls at start, the
// three gesture views its XAML and code use (AbsoluteLayout, Image, Label) with their Tapped and LongPressed events,
// and the event arguments with the touch point (Center). There is no touch screen here, so a host raises a gesture
// through IGestureView.RaiseTapped / RaiseLongPressed; each view then raises its event with itself as sender.
// Position, size, scale, translation and anchor are MAUI's own VisualElement properties, which these views inherit.
using Microsoft.Maui.Hosting;

namespace MR.Gestures
{
    public static class MauiAppBuilderExtensions
    {
        /// <summary>Called once at start. There is no licence handling here: the key is not read.</summary>
        public static MauiAppBuilder ConfigureMRGestures(this MauiAppBuilder builder, string licenseKey)
        {
            ArgumentNullException.ThrowIfNull(builder);
            return builder;
        }
    }

    /// <summary>Where a tap landed, relative to the view that was tapped.</summary>
    public class TapEventArgs : EventArgs
    {
        public TapEventArgs(Point center) => Center = center;

        public Point Center { get; }
    }

    /// <summary>Where a long press landed, relative to the view that was pressed.</summary>
    public class LongPressEventArgs : EventArgs
    {
        public LongPressEventArgs(Point center) => Center = center;

        public Point Center { get; }
    }

    /// <summary>What a host calls to play the user's finger on a gesture view.</summary>
    public interface IGestureView
    {
        /// <summary>Raises Tapped at <paramref name="center"/> (view coordinates); false if nothing listens.</summary>
        bool RaiseTapped(Point center);

        /// <summary>Raises LongPressed at <paramref name="center"/> (view coordinates); false if nothing listens.</summary>
        bool RaiseLongPressed(Point center);
    }

    // The three views share one way of raising their events.
    internal static class Gesture
    {
        public static bool Raise<T>(object sender, EventHandler<T> handler, T args)
        {
            if (handler == null)
                return false;
            handler(sender, args);
            return true;
        }
    }

    public class AbsoluteLayout : Microsoft.Maui.Controls.AbsoluteLayout, IGestureView
    {
        public event EventHandler<TapEventArgs> Tapped;
        public event EventHandler<LongPressEventArgs> LongPressed;

        public bool RaiseTapped(Point center) => Gesture.Raise(this, Tapped, new TapEventArgs(center));
        public bool RaiseLongPressed(Point center) => Gesture.Raise(this, LongPressed, new LongPressEventArgs(center));
    }

    public class Image : Microsoft.Maui.Controls.Image, IGestureView
    {
        public event EventHandler<TapEventArgs> Tapped;
        public event EventHandler<LongPressEventArgs> LongPressed;

        public bool RaiseTapped(Point center) => Gesture.Raise(this, Tapped, new TapEventArgs(center));
        public bool RaiseLongPressed(Point center) => Gesture.Raise(this, LongPressed, new LongPressEventArgs(center));
    }

    public class Label : Microsoft.Maui.Controls.Label, IGestureView
    {
        public event EventHandler<TapEventArgs> Tapped;
        public event EventHandler<LongPressEventArgs> LongPressed;

        public bool RaiseTapped(Point center) => Gesture.Raise(this, Tapped, new TapEventArgs(center));
        public bool RaiseLongPressed(Point center) => Gesture.Raise(this, LongPressed, new LongPressEventArgs(center));
    }
}
