// Stand-in for SkiaSharp.Views.Maui.Controls (not served here; SkiaSharp itself is): a view that
// paints itself on a real SKSurface when invalidated, and raises Touch when touched.
using SkiaSharp;

namespace SkiaSharp.Views.Maui
{
    public class SKPaintSurfaceEventArgs : EventArgs
    {
        public SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info)
        {
            Surface = surface;
            Info = info;
        }

        public SKSurface Surface { get; }
        public SKImageInfo Info { get; }
    }

    public enum SKTouchAction { Entered, Pressed, Moved, Released, Cancelled, Exited, WheelChanged }

    public class SKTouchEventArgs : EventArgs
    {
        public SKTouchEventArgs(long id, SKTouchAction actionType, SKPoint location, bool inContact)
        {
            Id = id;
            ActionType = actionType;
            Location = location;
            InContact = inContact;
        }

        public long Id { get; }
        public SKTouchAction ActionType { get; }
        public SKPoint Location { get; }
        public bool InContact { get; }
        public bool Handled { get; set; }
    }

    public static class Extensions
    {
        public static SKColor ToSKColor(this Microsoft.Maui.Graphics.Color color)
        {
            color.ToRgba(out var r, out var g, out var b, out var a);
            return new SKColor(r, g, b, a);
        }
    }
}

namespace SkiaSharp.Views.Maui.Controls
{
    public class SKCanvasView : View
    {
        public static readonly BindableProperty EnableTouchEventsProperty =
            BindableProperty.Create(nameof(EnableTouchEvents), typeof(bool), typeof(SKCanvasView), false);

        public bool EnableTouchEvents
        {
            get => (bool)GetValue(EnableTouchEventsProperty);
            set => SetValue(EnableTouchEventsProperty, value);
        }

        /// <summary>What the view showed after it was last painted.</summary>
        public SKImage Snapshot { get; private set; }

        public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;

        public event EventHandler<SKTouchEventArgs> Touch;

        bool painting, invalidatedWhilePainting;

        /// <summary>
        /// Repaints at once, at the laid-out size or else the requested one; asked again while
        /// painting, it paints once more after, so the last request shows.
        /// </summary>
        public void InvalidateSurface()
        {
            if (painting)
            {
                invalidatedWhilePainting = true;
                return;
            }

            painting = true;
            try
            {
                do
                {
                    invalidatedWhilePainting = false;
                    Paint();
                }
                while (invalidatedWhilePainting);
            }
            finally
            {
                painting = false;
            }
        }

        void Paint()
        {
            var width = (int)(Width > 0 ? Width : WidthRequest > 0 ? WidthRequest : 1);
            var height = (int)(Height > 0 ? Height : HeightRequest > 0 ? HeightRequest : 1);
            var info = new SKImageInfo(width, height);
            using var surface = SKSurface.Create(info);
            PaintSurface?.Invoke(this, new SKPaintSurfaceEventArgs(surface, info));
            var previous = Snapshot;
            Snapshot = surface.Snapshot();
            previous?.Dispose();
        }

        /// <summary>A touch at the point; delivered only when touch events are enabled.</summary>
        public void OnTouch(SKTouchEventArgs e)
        {
            if (EnableTouchEvents)
            {
                Touch?.Invoke(this, e);
            }
        }
    }
}

namespace SkiaSharp.Views.Maui.Controls.Hosting
{
    public static class AppHostBuilderExtensions
    {
        public static MauiAppBuilder UseSkiaSharp(this MauiAppBuilder builder) => builder;
    }
}
