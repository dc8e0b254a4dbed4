// Stand-in for Xamarin.Android's bitmap types, so that BitmapHelpers.cs builds without Android.
// There is no Android image decoder here: nothing is decoded and compressing writes no bytes.
using System.IO;

namespace Android.Graphics
{
    public class Bitmap
    {
        public enum CompressFormat
        {
            Png
        }

        public int Width { get; private set; }

        public int Height { get; private set; }

        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            return false;
        }

        public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height, Matrix matrix, bool filter)
        {
            return new Bitmap() { Width = (int)(width * matrix.ScaleX), Height = (int)(height * matrix.ScaleY) };
        }
    }

    public static class BitmapFactory
    {
        public class Options
        {
            public bool InJustDecodeBounds { get; set; }

            public int InSampleSize { get; set; }

            public int OutWidth { get; set; }

            public int OutHeight { get; set; }
        }

        public static Bitmap DecodeStream(Stream stream)
        {
            return null;
        }

        /// <summary>
        /// Options is ignored, so OutWidth and OutHeight stay 0; Android sets them from the image,
        /// even when InJustDecodeBounds is set.
        /// </summary>
        public static Bitmap DecodeFile(string pathName, Options options)
        {
            return null;
        }
    }

    public class Matrix
    {
        internal float ScaleX = 1;

        internal float ScaleY = 1;

        public bool PostScale(float sx, float sy)
        {
            ScaleX *= sx;
            ScaleY *= sy;
            return true;
        }
    }
}
