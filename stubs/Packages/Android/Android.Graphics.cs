// Stand-in for the Android SDK binding's Android.Graphics: bitmaps decoded, scaled, drawn and
// compressed through the served SkiaSharp.
using SkiaSharp;

namespace Android.Graphics
{
    public class Bitmap
    {
        internal Bitmap(SKBitmap native) => Native = native;

        internal SKBitmap Native { get; private set; }

        public int Width => Native.Width;
        public int Height => Native.Height;

        public enum CompressFormat { Jpeg, Png, Webp }

        public class Config
        {
            internal static readonly Config Argb8888 = new();
        }

        public Config GetConfig() => Config.Argb8888;

        public static Bitmap CreateBitmap(int width, int height, Config config) => new(new SKBitmap(width, height));

        public static Bitmap CreateScaledBitmap(Bitmap source, int width, int height, bool filter) =>
            new(source.Native.Resize(new SKImageInfo(width, height), new SKSamplingOptions(SKFilterMode.Linear)));

        public void Recycle() { Native?.Dispose(); Native = null; }

        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            // Webp is encoded as JPEG here; Android's compress writes WebP for that format.
            using var data = Native.Encode(format == CompressFormat.Png ? SKEncodedImageFormat.Png : SKEncodedImageFormat.Jpeg, quality);
            data.SaveTo(stream);
            return true;
        }
    }

    public static class BitmapFactory
    {
        public class Options
        {
            public bool InPurgeable { get; set; }
        }

        public static Bitmap DecodeByteArray(byte[] data, int offset, int length, Options options) =>
            new(SKBitmap.Decode(data.AsSpan(offset, length)));
    }

    public class Matrix { }

    public class Paint { }

    public class Canvas
    {
        readonly SKCanvas canvas;

        public Canvas(Bitmap bitmap) => canvas = new SKCanvas(bitmap.Native);

        /// <summary>
        /// The matrix is ignored and the bitmap is drawn at the origin, whereas Android's canvas
        /// applies the matrix to the bitmap.
        /// </summary>
        public void DrawBitmap(Bitmap bitmap, Matrix matrix, Paint paint) => DrawBitmap(bitmap, 0, 0, paint);

        public void DrawBitmap(Bitmap bitmap, float left, float top, Paint paint)
        {
            canvas.DrawBitmap(bitmap.Native, left, top);
            canvas.Flush();
        }
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable { }
}

namespace Android.Widget
{
    public class EditText
    {
        public Android.Graphics.Drawables.Drawable Background { get; set; } = new();
    }
}
