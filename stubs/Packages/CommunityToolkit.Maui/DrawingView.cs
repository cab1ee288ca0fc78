// Stand-in for CommunityToolkit.Maui's DrawingView (not served here): it keeps the lines drawn
// on it and renders them to a PNG with the served SkiaSharp.
using System.Collections.ObjectModel;
using SkiaSharp;

namespace CommunityToolkit.Maui.Core
{
    public class DrawingLine
    {
        public ObservableCollection<PointF> Points { get; init; } = new();
        public Color LineColor { get; init; } = Colors.Black;
        public float LineWidth { get; init; } = 5;
    }

    public class DrawingLineCompletedEventArgs : EventArgs
    {
        public DrawingLineCompletedEventArgs(DrawingLine lastDrawingLine) => LastDrawingLine = lastDrawingLine;

        public DrawingLine LastDrawingLine { get; }
    }
}

namespace CommunityToolkit.Maui.Views
{
    using CommunityToolkit.Maui.Core;

    public class DrawingView : View
    {
        public static readonly BindableProperty IsMultiLineModeEnabledProperty =
            BindableProperty.Create(nameof(IsMultiLineModeEnabled), typeof(bool), typeof(DrawingView), false);

        public static readonly BindableProperty LineColorProperty =
            BindableProperty.Create(nameof(LineColor), typeof(Color), typeof(DrawingView), Colors.Black);

        public static readonly BindableProperty LineWidthProperty =
            BindableProperty.Create(nameof(LineWidth), typeof(float), typeof(DrawingView), 5f);

        public bool IsMultiLineModeEnabled
        {
            get => (bool)GetValue(IsMultiLineModeEnabledProperty);
            set => SetValue(IsMultiLineModeEnabledProperty, value);
        }

        public Color LineColor
        {
            get => (Color)GetValue(LineColorProperty);
            set => SetValue(LineColorProperty, value);
        }

        public float LineWidth
        {
            get => (float)GetValue(LineWidthProperty);
            set => SetValue(LineWidthProperty, value);
        }

        public ObservableCollection<DrawingLine> Lines { get; } = new();

        public event EventHandler<DrawingLineCompletedEventArgs> DrawingLineCompleted;

        /// <summary>A finger stroke through the points; a disabled pad takes no strokes.</summary>
        public void Draw(IEnumerable<PointF> points)
        {
            if (!IsEnabled)
            {
                return;
            }

            // The toolkit's view builds strokes from touch input and has no such method; here the
            // caller passes the points, and the line takes the view's colour and width at the
            // moment of the call.
            var line = new DrawingLine { Points = new(points), LineColor = LineColor, LineWidth = LineWidth };
            if (!IsMultiLineModeEnabled)
            {
                Lines.Clear();
            }

            Lines.Add(line);
            DrawingLineCompleted?.Invoke(this, new DrawingLineCompletedEventArgs(line));
        }

        public void Clear() => Lines.Clear();

        /// <summary>
        /// The lines as a PNG of the size asked for, scaled down to fit; a size that is not set
        /// yet (no layout) takes the lines' own extent.
        /// </summary>
        public Task<Stream> GetImageStream(double desiredWidth, double desiredHeight, CancellationToken token = default)
        {
            var points = Lines.SelectMany(l => l.Points).ToList();
            var extentX = points.Count == 0 ? 1 : points.Max(p => p.X) + LineWidth;
            var extentY = points.Count == 0 ? 1 : points.Max(p => p.Y) + LineWidth;
            var width = desiredWidth > 0 ? desiredWidth : extentX;
            var height = desiredHeight > 0 ? desiredHeight : extentY;
            var scale = (float)Math.Min(1, Math.Min(width / extentX, height / extentY));

            using var surface = SKSurface.Create(new SKImageInfo(Math.Max(1, (int)width), Math.Max(1, (int)height)));
            surface.Canvas.Clear(SKColors.Transparent);
            surface.Canvas.Scale(scale);
            foreach (var line in Lines)
            {
                using var paint = new SKPaint
                {
                    Color = SKColor.Parse(line.LineColor.ToArgbHex()),
                    StrokeWidth = line.LineWidth,
                    Style = SKPaintStyle.Stroke,
                    StrokeCap = SKStrokeCap.Round,
                    IsAntialias = true
                };
                using var path = new SKPath();
                path.AddPoly(line.Points.Select(p => new SKPoint(p.X, p.Y)).ToArray(), close: false);
                surface.Canvas.DrawPath(path, paint);
            }

            using var image = surface.Snapshot();
            using var data = image.Encode(SKEncodedImageFormat.Png, 100);
            return Task.FromResult<Stream>(new MemoryStream(data.ToArray()));
        }
    }
}
