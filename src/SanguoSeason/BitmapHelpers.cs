using System.IO;
using Android.Graphics;

namespace SanguoSeason
{
    /// <summary>
    /// Extension helpers for converting, scaling and loading Android bitmaps.
    /// </summary>
    public static class BitmapHelpers
    {
        public static byte[] ToBytes(this Bitmap bitmap)
        {
            using (var ms = new MemoryStream())
            {
                // PNG is lossless, so the quality argument of 0 is ignored and the image is not
                // degraded.
                bitmap.Compress(Bitmap.CompressFormat.Png, 0, ms);
                return ms.ToArray();
            }
        }

        public static Bitmap ToBitmap(this byte[] bytes)
        {
            using (var ms = new MemoryStream(bytes))
            {
                // The stream can be disposed on return because DecodeStream has finished reading
                // it by then.
                return BitmapFactory.DecodeStream(ms);
            }
        }

        public static Bitmap ResizeImage(Bitmap bitmap, int w, int h, bool sameRatio)
        {
            Bitmap BitmapOrg = bitmap;
            int width = BitmapOrg.Width;
            int height = BitmapOrg.Height;
            int newWidth = w;
            int newHeight = h;

            // calculate the scale
            float scaleWidth = ((float)newWidth) / width;
            float scaleHeight = ((float)newHeight) / height;
            // Using the smaller scale on both axes keeps the aspect ratio and fits inside w by h.
            // For example, 400x200 into 100x100 gives scales 0.25 and 0.5, so both become 0.25 and
            // the result is 100x50.
            if (sameRatio)
            {
                if (scaleWidth > scaleHeight)
                {
                    scaleWidth = scaleHeight;
                }
                else
                {
                    scaleHeight = scaleWidth;
                }
            }
            // createa matrix for the manipulation
            Matrix matrix = new Matrix();
            // resize the Bitmap
            matrix.PostScale(scaleWidth, scaleHeight);
            Bitmap resizedBitmap = Bitmap.CreateBitmap(BitmapOrg, 0, 0, width, height, matrix, true);
            return resizedBitmap;
        }

        public static Bitmap LoadAndResizeBitmap(this string fileName, int width, int height)
        {
            // First we get the the dimensions of the file on disk
            BitmapFactory.Options options = new BitmapFactory.Options { InJustDecodeBounds = true };
            // With InJustDecodeBounds set, this fills only OutWidth and OutHeight and returns no
            // bitmap.
            BitmapFactory.DecodeFile(fileName, options);

            // Next we calculate the ratio that we need to resize the image by
            // in order to fit the requested dimensions.
            int outHeight = options.OutHeight;
            int outWidth = options.OutWidth;
            int inSampleSize = 1;

            if (outHeight > height || outWidth > width)
            {
                // The shorter side decides the factor. For example, 4000x3000 into 800x600 gives
                // 3000/600 = 5. Integer division can give 0 when only one side is too large, and
                // the decoder treats values below 1 as 1.
                inSampleSize = outWidth > outHeight
                    ? outHeight / height
                    : outWidth / width;
            }

            // Now we will load the image and have BitmapFactory resize it for us.
            options.InSampleSize = inSampleSize;
            options.InJustDecodeBounds = false;
            Bitmap resizedBitmap = BitmapFactory.DecodeFile(fileName, options);

            return resizedBitmap;
        }
    }
}
