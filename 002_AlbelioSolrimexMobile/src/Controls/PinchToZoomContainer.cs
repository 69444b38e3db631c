/*
 * A view that lets the user pinch-zoom and pan its content, an AbsoluteLayout whose first child is
 * an Image and which may hold ZoomFrame markers, and that maps screen points back to image pixels.
 * The pinch and pan handlers share the scale, offset and timing fields, and both do nothing until
 * ImageSize is set. InitialScale should run after layout, because it reads Content size and sets
 * the minimum zoom. Pinching changes the scale and resizes the markers. Panning is skipped during
 * a pinch and briefly after one. Both raise ZoomFinished when they end.
 */
using Albelio.Solrimex.Mobile.Interfaces;
using Albelio.Solrimex.Mobile.Models;
using Location = Microsoft.Maui.Devices.Sensors.Location;

namespace Albelio.Solrimex.Mobile.Controls;

public class PinchToZoomContainer : ContentView
{
    /// <summary>
    /// The zoom that pinches accumulate, kept equal to Content.Scale after each update and floored
    /// at minScale.
    /// </summary>
    private double currentScale = 1;
    private double startScale = 1;
    /// <summary>
    /// The shift that scaling about the centre causes, -(W - W*s)/2. For a width of 400 at scale 2
    /// it is 200. It is subtracted from TranslationX to get a shift measured from the top-left.
    /// </summary>
    private double xOffset = 0;
    private double yOffset = 0;
    private double originalImageScaleToScreenX = 1;
    private double originalImageScaleToScreenY = 1;
    /// <summary>
    /// Set by InitialScale. It is the lowest zoom a pinch can reach and the basis of the pan
    /// limits.
    /// </summary>
    private double minScale = 1;
    private double lastScale = 1;
    /// <summary>
    /// The pan total already applied, so that each Running update moves only by the new increment.
    /// </summary>
    private double lastTotalX;
    private double lastTotalY;
    public bool IsMoved { get; set; } = false;
    private double movedX;
    private double movedY;

    private bool isPinching;

    /// <summary>
    /// Pans that start within this interval after a pinch ends are ignored, so the lift of the
    /// pinch's fingers does not jump the content.
    /// </summary>
    private TimeSpan timeoutDuration = TimeSpan.FromSeconds(0.2);
    /// <summary>
    /// Starts four seconds in the past, so the very first pan is not blocked by the timeout.
    /// </summary>
    private DateTime lastPinch = DateTime.Now.AddSeconds(-4);
    private bool firstPan = true;

    /// <summary>
    /// Raised with currentScale when a pinch or a pan completes.
    /// </summary>
    public event EventHandler<double> ZoomFinished;
    public ImageSizeResult ImageSize { get; set; }

    public PinchToZoomContainer()
    {
        var pinchGesture = new PinchGestureRecognizer();
        pinchGesture.PinchUpdated += OnPinchUpdated;
        GestureRecognizers.Add(pinchGesture);

        var panGesture = new PanGestureRecognizer();
        panGesture.PanUpdated += OnPanUpdated;
        GestureRecognizers.Add(panGesture);
    }

    /// <summary>
    /// Returns the image pixel under the centre of the view, or (0,0) when Content is not an
    /// AbsoluteLayout or ImageSize is null. It casts the first child to Image.
    /// </summary>
    public ValueTuple<double, double> CalculateCrossHair()
    {
        ValueTuple<double, double> crossHairPosition = new(0, 0);
        if (Content is AbsoluteLayout contentLayout)
        {
            if (ImageSize != null)
            {
                var image = (Image)contentLayout.Children.First();
                originalImageScaleToScreenX = ImageSize.Width / image.Width;
                originalImageScaleToScreenY = ImageSize.Height / image.Height;
                // Take the centre point, remove the top-left shift, divide by the zoom, then
                // convert to pixels with the size ratio and ImageSize.Scale. With width 400, scale
                // 2, xOffset 200 and TranslationX 100, this gives (200 - (100 - 200)) / 2 = 150
                // units.
                double xOnScreen = ((Content.Width / 2) - (Content.TranslationX - xOffset)) / currentScale * originalImageScaleToScreenX * ImageSize.Scale;
                double yOnScreen = ((Content.Height / 2) - (Content.TranslationY - yOffset)) / currentScale * originalImageScaleToScreenY * ImageSize.Scale;

                crossHairPosition.Item1 = xOnScreen;
                crossHairPosition.Item2 = yOnScreen;
            }
        }
        return crossHairPosition;
    }

    private void OnPinchUpdated(object sender, PinchGestureUpdatedEventArgs e)
    {
        if (ImageSize == null)
        {
            return;
        }
        IsMoved = true;

        if (e.Status == GestureStatus.Started)
        {
            isPinching = true;
            // Store the current scale factor applied to the wrapped user interface element.
            startScale = Content.Scale;
            lastScale = Content.Scale;
            movedX = Content.TranslationX;
            movedY = Content.TranslationY;
        }
        // Each update's e.Scale is the change since the previous update, so the zoom grows by
        // (e.Scale - 1) * startScale. With startScale 2 and e.Scale 1.1, the zoom grows by 0.2.
        if (e.Status == GestureStatus.Running)
        {
            // Calculate the scale factor to be applied.
            currentScale += (e.Scale - 1) * startScale;
            currentScale = Math.Max(minScale, currentScale);

            // The existing translation is scaled by the same ratio as the zoom. A translation of
            // 100 at scale 2 going to 2.2 gains 10.
            double differenceTranslationX = (Content.TranslationX / lastScale) * (currentScale - lastScale);
            double differenceTranslationY = (Content.TranslationY / lastScale) * (currentScale - lastScale);
            Content.TranslationX +=  differenceTranslationX;
            Content.TranslationY +=  differenceTranslationY;
            Content.Scale = currentScale;
            lastScale = currentScale;

            // The offsets are refreshed after the scale changes, because CalculateCrossHair,
            // GetFrameFromXy and panning read them.
            xOffset = -((Content.Width - (Content.Width * Content.Scale)) / 2);
            yOffset = -((Content.Height - (Content.Height * Content.Scale)) / 2);
        }
        if (e.Status == GestureStatus.Completed)
        {
            // The end time is recorded for the pan timeout, and the markers are resized before
            // listeners are told the new scale.
            lastPinch = DateTime.Now;
            isPinching = false;
            updateMarkerSize();
            ZoomFinished?.Invoke(this, currentScale);
        }
    }

    /// <summary>
    /// Multiplies the zoom by zoomFactor and translates so that the content point (xPosition,
    /// yPosition), measured from its unscaled top-left, sits at the view centre. With width 400 and
    /// scale 2, x = 150 gives -(300 - 200) + 200 = 100, which CalculateCrossHair reads back as 150.
    /// </summary>
    public void MoveToRealPosition(int xPosition, int yPosition, float zoomFactor = 1)
    {
        Content.Scale *= zoomFactor;
        xOffset = -((Content.Width - (Content.Width * Content.Scale)) / 2);
        yOffset = -((Content.Height - (Content.Height * Content.Scale)) / 2);

        var x = xPosition;
        var y = yPosition;
        var W = Content.Width / 2;
        var H = Content.Height / 2;

        Content.TranslationX = -(x * Content.Scale - W) + xOffset;
        Content.TranslationY = -(y * Content.Scale - H) + yOffset;

        // Syncing currentScale here makes the next pinch start from this zoom and not an older
        // one.
        currentScale = Content.Scale;
    }

    /// <summary>
    /// Shrinks the ZoomFrame children as the zoom grows, and only runs while currentScale is above
    /// 0 and below 23.
    /// </summary>
    public void updateMarkerSize()
    {
        if (currentScale > 0 && currentScale < 23)
        {
            var alContainer = Content;
            if (alContainer is AbsoluteLayout alContainerLayout)
            {
                foreach (var exchild in alContainerLayout.Children)
                {
                    if (exchild is ZoomFrame bvMarker)
                    {
                        if (Device.Idiom == TargetIdiom.Tablet)
                        {
                            // On tablets the marker scale is 1 + minScale - currentScale, clamped
                            // to [0.9 * minScale, 1]. With minScale 0.5 and a zoom of 0.8, this
                            // gives 0.7.
                            double diff = (1 + (minScale - currentScale));
                            bvMarker.Scale = Math.Clamp(diff, minScale * 0.9, 1);
                        }
                        else
                        {
                            if (currentScale >= 0 && currentScale <= 1)
                            {
                                bvMarker.Scale = 1;
                            }
                            else
                            {
                                // On other devices the marker scale is 1 / (1.25 * zoom) above
                                // zoom 1. A zoom of 4 gives 0.2.
                                bvMarker.Scale = 1 / (currentScale * 1.25);
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Sets both the floor and the current zoom. A translation equal to the offset brings the
    /// scaled content's top-left back to the view origin: a width of 400 at scale 0.5 gives -100.
    /// </summary>
    public void InitialScale(double scale)
    {
        this.minScale = scale;
        this.currentScale = scale;
        Content.Scale = scale;
        Content.TranslationX = -((Content.Width - (Content.Width * scale)) / 2);
        Content.TranslationY = -((Content.Height - (Content.Height * scale)) / 2);

        xOffset = -((Content.Width - (Content.Width * scale)) / 2);
        yOffset = -((Content.Height - (Content.Height * scale)) / 2);
    }
    protected override void LayoutChildren(double x, double y, double width, double height)
    {
        base.LayoutChildren(x, y, width, height);
    }
    private void Layout_Tapped(object sender, MR.Gestures.TapEventArgs e)
    {
    }

    /// <summary>
    /// Moves the content by the pan increment, clamped to limits built from minScale and ImageSize.
    /// It ignores input while pinching, below minScale, without ImageSize, and within
    /// timeoutDuration of the last pinch.
    /// </summary>
    private void OnPanUpdated(object sender, PanUpdatedEventArgs e)
    {
        if(isPinching)
            return;
        if (Content.Scale < minScale)
            return;
        if (ImageSize == null)
            return;
        if (DateTime.Now < lastPinch.Add(timeoutDuration))
            return;
        IsMoved = true;


        switch (e.StatusType)
        {
            case GestureStatus.Started:
                lastTotalX = 0;
                lastTotalY = 0;
                break;
            case GestureStatus.Running:
                // On the first Running update, the baseline is set to the current total, so this
                // step is zero and movement made before it is dropped. Scale here is the
                // container's own Scale, not Content.Scale.
                if (firstPan)
                {
                    lastTotalX = (e.TotalX * Scale) * -1;
                    lastTotalY = (e.TotalY * Scale) * -1;
                    firstPan = false;
                }
                // x and y are the negated step since the last update. Totals of 30 and then 50 at
                // Scale 1 give x = -50 + 30 = -20, and that moves the content 20 to the right
                // below.
                double x = 0 - (e.TotalX * Scale) - lastTotalX;
                double y = 0 - (e.TotalY * Scale) - lastTotalY;

                double width = ImageSize.Width * Content.Scale;
                double height = ImageSize.Height * Content.Scale;

                double minY = Content.Height - (minScale * ImageSize.Height);
                double minX = Content.Width - (minScale * ImageSize.Width);

                xOffset = -((Content.Width - (Content.Width * Content.Scale)) / 2);
                yOffset = -((Content.Height - (Content.Height * Content.Scale)) / 2);

                // The step is clamped so the content stays within bounds made from the current
                // translation, the centre-scaling offset, the size gap at minScale and half the
                // view size.
                double minXlimit = (xOffset * -1) + Content.TranslationX - minX - (Content.Width / 2);
                double maxXlimit = (xOffset * -1) + (Content.TranslationX + minX) + (width - Content.Width) + (Content.Width / 2);

                if (x < minXlimit)
                {
                    x = minXlimit;
                }
                if (x > maxXlimit)
                {
                    x = maxXlimit;
                }

                double minYlimit = (yOffset * -1) + Content.TranslationY - minY - (Content.Height / 2);
                double maxYlimit = (yOffset * -1) + (Content.TranslationY + minY) + (height - Content.Height) + (Content.Height / 2);

                if (y < minYlimit)
                {
                    y = minYlimit;
                }
                if (y > maxYlimit)
                {
                    y = maxYlimit;
                }

                Content.TranslationX += (0 - x);
                Content.TranslationY += (0 - y);

                // The current totals are stored so the next update moves only by its own
                // increment.
                lastTotalX = 0 - (e.TotalX * Scale);
                lastTotalY = 0 - (e.TotalY * Scale);
                break;
            case GestureStatus.Completed:
                // The baseline and firstPan are reset so the next pan starts fresh, and listeners
                // are told the view has moved.
                lastTotalX = 0;
                lastTotalY = 0;
                firstPan = true;
                ZoomFinished?.Invoke(this, currentScale);
                break;
        }
    }

    /// <summary>
    /// Converts a screen point to unscaled content coordinates, as CalculateCrossHair does. It then
    /// returns the children whose centre, X plus half the first ZoomFrame's width, lies within that
    /// half width of the point on both axes. It returns null when Content is not an AbsoluteLayout
    /// or has no ZoomFrame.
    /// </summary>
    public List<ZoomFrame>? GetFrameFromXy(Point point)
    {
        float factor;
        float halfFrameSize;
        List<ZoomFrame>? frames = null;
        double xOnScreen = (point.X - (Content.TranslationX - xOffset)) / currentScale;
        double yOnScreen = (point.Y - (Content.TranslationY - yOffset)) / currentScale;
        if (Content is AbsoluteLayout layout)
        {
            if (layout.Children.Any(x => x is ZoomFrame))
            {
                ZoomFrame firstFrame = (ZoomFrame)layout.Children.First(x => x is ZoomFrame);
                factor = (float)firstFrame.Scale;
                halfFrameSize = (float)firstFrame.Width / 2;

                frames = layout.Children.Where(v => v is BoxView box && box.X + halfFrameSize >= xOnScreen - halfFrameSize && box.X + halfFrameSize <= xOnScreen + halfFrameSize && box.Y + halfFrameSize >= yOnScreen - halfFrameSize && box.Y + halfFrameSize <= yOnScreen + halfFrameSize).Cast<ZoomFrame>().ToList();
            }
        }
        return frames;
    }
}

/// <summary>
/// A BoxView that holds a Marker model. GetFrameFromXy finds it and updateMarkerSize rescales it.
/// </summary>
public class ZoomFrame : BoxView
{
    public ZoomFrame()
    {
    }
    public Marker Marker { get; set; }
}
