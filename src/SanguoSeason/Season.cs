using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SeasonContracts;

namespace SanguoSeason
{
    /// <summary>
    /// Platform and graphics facade of the desktop build (MonoGame DesktopGL), over SeasonBase.Game1
    /// and the one GraphicsDeviceManager made in InitGraphicsDeviceManager.
    /// </summary>
    public static class Season
    {
        internal static GraphicsDeviceManager graphics;

        /// <summary>
        /// Pending platform-callback task; SeasonTask clears it after OnStartFinish.
        /// </summary>
        public static SeasonTask seasonTask;

        /// <summary>
        /// Photo-picker status shared with ChoosePhotoPanel: "", "ChoosePictureStart", "ChoosePictureSuccess".
        /// </summary>
        public static string picStatus = "";

        /// <summary>
        /// The Android activity, read only by the PlayStore branch of InAppPayment; the desktop has none.
        /// </summary>
        public static Android.App.Activity Activity1;

        public static PlatForm PlatForm
        {
            get { return PlatForm.Desktop; }
        }

        public static GraphicsDevice GraphicsDevice
        {
            get { return SeasonBase.Game1.GraphicsDevice; }
        }

        public static bool IsActive
        {
            get { return SeasonBase.Game1.IsActive; }
        }

        /// <summary>
        /// The window size of the desktop build: the 800*480 layout the screens are drawn for.
        /// </summary>
        public static string PreferResolution
        {
            get { return "800*480"; }
        }

        /// <summary>
        /// MonoGame needs the manager made inside the Game constructor, which is where CoreGame calls this.
        /// </summary>
        public static void InitGraphicsDeviceManager()
        {
            graphics = new GraphicsDeviceManager(SeasonBase.Game1);
        }

        public static void SetGraphicsWidthHeight(int width, int height)
        {
            graphics.PreferredBackBufferWidth = width;
            graphics.PreferredBackBufferHeight = height;
        }

        public static void GraphicsApplyChanges()
        {
            graphics.ApplyChanges();
        }

        public static void Sleep(int milliseconds)
        {
            Thread.Sleep(milliseconds);
        }
    }
}
