/*
 * Decodes an image byte array and scales it proportionally so that one side matches the target
 * size. It then crops the result to exactly width by height from the top-left corner and returns
 * it as PNG bytes. Each intermediate Android bitmap is recycled once it is no longer needed, which
 * frees its native memory.
 */
using Android.Graphics;
using fenrator.PlatformSpecificInterfaces;

namespace fenrator.Services
{
    public class MediaService : IMediaService
    {
        public byte[] ResizeImage(byte[] imageData, float width, float height)
        {
            BitmapFactory.Options options = new BitmapFactory.Options
            {
                InPurgeable = true
            };

            var loadedImage = BitmapFactory.DecodeByteArray(imageData, 0, imageData.Length, options);

            float destinationX = 0;
            float destinationY = 0;
            int sourceHeight = loadedImage.Height;
            int sourceWidth = loadedImage.Width;

            // With the destination values still 0, these are just the source height and width, so
            // the comparison picks the shorter side. For a 400x300 source into 200x200, 300 < 400,
            // so the height becomes 200, the scale is 300/200 = 1.5 and the width is 400/1.5,
            // about 266.
            float heightDifference = System.Math.Abs(sourceHeight - destinationY);
            float widthDifference = System.Math.Abs(sourceWidth - destinationX);

            if (heightDifference < widthDifference)
            {
                destinationY = height;
                float scaleFactor = sourceHeight / height;
                destinationX = sourceWidth / scaleFactor;
            }
            else
            {
                destinationX = width;
                float scaleFactor = sourceWidth / width;
                destinationY = sourceHeight / scaleFactor;
            }

            var intermediate = Bitmap.CreateScaledBitmap(loadedImage, (int)destinationX, (int)destinationY, true);
            loadedImage.Recycle();

            // final and tempImage share the target size and the scaled image's pixel config.
            var final = Bitmap.CreateBitmap((int)width, (int)height, intermediate.GetConfig());
            var tempImage = Bitmap.CreateBitmap(final.Width, final.Height, final.GetConfig());
            var canvas = new Canvas(tempImage);

            canvas.DrawBitmap(final, new Matrix(), null);
            // Drawn at the top-left, so any part of the scaled image beyond width or height is cut
            // off, such as the right 66 columns in the 266x200 example.
            canvas.DrawBitmap(intermediate, 0, 0, null);
            intermediate.Recycle();
            final.Recycle();

            using var ms = new System.IO.MemoryStream();
            // PNG is lossless, so the quality value 100 has no effect.
            tempImage.Compress(Bitmap.CompressFormat.Png, 100, ms);
            tempImage.Recycle();

            return ms.ToArray();
        }
    }
}
