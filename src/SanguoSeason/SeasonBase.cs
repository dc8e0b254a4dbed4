using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using SanguoSeason.GameManager;

namespace SanguoSeason
{
    /// <summary>
    /// Services of the desktop build: flags, window, sound, the user folder, picture work and the
    /// device and store calls. The store, ads, links and the photo picker are stand-ins that only
    /// record what was asked (DeviceRequests).
    /// </summary>
    public class SeasonBase
    {
        static readonly SeasonBase current = new SeasonBase();

        /// <summary>
        /// Ready from the start: CoreGame's constructor reads the settings through it.
        /// </summary>
        public static SeasonBase Current
        {
            get { return current; }
        }

        public static string Product = "SanguoSeason";

        public static string GameVersion = "1.0.0";

        public static Game1 Game1 { get; set; }

        /// <summary>
        /// True once the game data is loaded; the computed members of the game objects read Session only then.
        /// </summary>
        public static bool SessionActive;

        #region 配置
        public string Channel
        {
            get { return ""; }
        }

        public PayMode PayMode
        {
            get { return PayMode.Normal; }
        }

        public bool DebugMode
        {
            get { return false; }
        }

        public bool DisplayMetroStart
        {
            get { return true; }
        }

        /// <summary>
        /// Developer settings of ProcessManager, off in the game: $SANGUOSEASON_PROCESSGAMEDATA=1
        /// rebuilds the .jso game data from its XML, $SANGUOSEASON_ASSETSPNG=1 premultiplies the
        /// source textures, both in the folder $SANGUOSEASON_SOLUTIONDIR (the one that holds
        /// SanguoSeason and SanguoSeason.Content, with its closing separator).
        /// </summary>
        public bool ProcessGameData { get; set; } = Environment.GetEnvironmentVariable("SANGUOSEASON_PROCESSGAMEDATA") == "1";

        public bool AssetsPng { get; set; } = Environment.GetEnvironmentVariable("SANGUOSEASON_ASSETSPNG") == "1";

        public string SolutionDir { get; set; } = Environment.GetEnvironmentVariable("SANGUOSEASON_SOLUTIONDIR") ?? "";

        public string ApplicationUrl { get; set; } = AppContext.BaseDirectory;

        public string PlatformPre
        {
            get { return ""; }
        }

        public string CurrentLanguage
        {
            get { return CultureInfo.CurrentUICulture.Name; }
        }

        public string PreferFullMode
        {
            get { return "Window"; }
        }

        public bool IsOnline
        {
            get { return NetworkInterface.GetIsNetworkAvailable(); }
        }

        public bool AdAvaliable
        {
            get { return false; }
        }
        #endregion

        #region 窗口与设备
        public void SetMouseVisible(bool visible)
        {
            Game1.IsMouseVisible = visible;
        }

        // Phone status bar, idle timer, snapped views and orientations: a desktop window has none.
        public void SetBarStyle()
        {
        }

        public void SetTimerDisabled(bool disabled)
        {
        }

        public void ApplicationViewChanged()
        {
        }

        public void SetOrientations()
        {
        }

        public void PreparePhone()
        {
        }

        public void SetWindowAllowUserResizing(bool allow)
        {
            Game1.Window.AllowUserResizing = allow;
        }

        public void SetFullScreen(bool fullScreen)
        {
            Season.graphics.IsFullScreen = fullScreen;
        }

        /// <summary>
        /// Session.ChangeDisplay leaves applying the new size to this on the desktop; the whole back
        /// buffer is the destination of the drawing.
        /// </summary>
        public void ProcessViewChanged()
        {
            Season.GraphicsApplyChanges();
            CoreGame.Current.fullScreenDestination = new Rectangle(0, 0, Season.graphics.PreferredBackBufferWidth, Season.graphics.PreferredBackBufferHeight);
        }

        public void Exit()
        {
            Game1.Exit();
        }

        /// <summary>
        /// MonoGame's window hands typed characters to the game itself; there is no capturer to hook.
        /// </summary>
        public void InitInputCapturer()
        {
        }

        /// <summary>
        /// No keyboard overlay covers the desktop window, so the screens never pause for text input.
        /// </summary>
        public bool InputTextNow()
        {
            return false;
        }

        /// <summary>
        /// A desktop has no device id of its own: the first one made is kept in Setting.config.
        /// </summary>
        public string GetDeviceID()
        {
            if (Setting.Current != null && !string.IsNullOrEmpty(Setting.Current.DeviceID))
            {
                return Setting.Current.DeviceID;
            }
            return Guid.NewGuid().ToString("N");
        }

        public string GetDeviceInfo()
        {
            return Environment.MachineName + " " + RuntimeInformation.OSArchitecture;
        }

        public string GetSystemInfo()
        {
            return RuntimeInformation.OSDescription + " " + RuntimeInformation.FrameworkDescription;
        }
        #endregion

        #region 音乐音效
        readonly object audioLock = new object();
        readonly Dictionary<string, SoundEffect> sounds = new Dictionary<string, SoundEffect>();
        SoundEffectInstance song;

        /// <summary>
        /// "Music/Name" or "Sound\\Name" is the file Content/Music/Name.wav or Content/Sound/Name.wav.
        /// </summary>
        SoundEffect LoadSound(string name)
        {
            SoundEffect sound;
            if (!sounds.TryGetValue(name, out sound))
            {
                using (Stream stream = TitleContainer.OpenStream("Content/" + name.Replace('\\', '/') + ".wav"))
                {
                    sound = SoundEffect.FromStream(stream);
                }
                sounds[name] = sound;
            }
            return sound;
        }

        /// <summary>
        /// Background music, looped until the next song; also called from background threads.
        /// </summary>
        public void PlaySong(string name)
        {
            lock (audioLock)
            {
                if (song != null)
                {
                    song.Stop();
                    song.Dispose();
                }
                song = LoadSound(name).CreateInstance();
                song.IsLooped = true;
                song.Volume = Setting.Current.MusicVolume.GetValueOrDefault() / 100f;
                song.Play();
            }
        }

        internal void StopSong()
        {
            lock (audioLock)
            {
                if (song != null)
                    song.Stop();
            }
        }

        public void PlayEffect(string name)
        {
            lock (audioLock)
            {
                LoadSound(name).Play(Setting.Current.SoundVolume.GetValueOrDefault() / 100f, 0f, 0f);
            }
        }
        #endregion

        #region 用户文件
        /// <summary>
        /// One flat folder: $SANGUOSEASON_USERDIR, else LocalApplicationData/SanguoSeason; made on demand.
        /// </summary>
        static string UserFolder
        {
            get
            {
                string folder = Environment.GetEnvironmentVariable("SANGUOSEASON_USERDIR");
                if (string.IsNullOrEmpty(folder))
                {
                    folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SanguoSeason");
                }
                Directory.CreateDirectory(folder);
                return folder;
            }
        }

        /// <summary>
        /// The folder is flat, so a name such as "/usertext.xml" or "a/b/c.png" stands for its last part.
        /// </summary>
        internal static string UserFileName(string name)
        {
            return Path.GetFileName(name.Replace('\\', '/'));
        }

        static string UserFilePath(string name)
        {
            return Path.Combine(UserFolder, UserFileName(name));
        }

        public bool[] UserFileExist(params string[] names)
        {
            return names.Select(name => !string.IsNullOrEmpty(name) && File.Exists(UserFilePath(name))).ToArray();
        }

        public void SaveUserFile(string name, byte[] data, SeasonTask done = null)
        {
            File.WriteAllBytes(UserFilePath(name), data);
            if (done != null)
            {
                done.Start();
            }
        }

        /// <summary>
        /// Files that are not there (or have no name) are passed over.
        /// </summary>
        public void DelUserFiles(string[] names, SeasonTask done = null)
        {
            foreach (string name in names.Where(na => !string.IsNullOrEmpty(na)))
            {
                File.Delete(UserFilePath(name));
            }
            if (done != null)
            {
                done.Start();
            }
        }

        public MemoryStream GetUserFile(string name)
        {
            return new MemoryStream(File.ReadAllBytes(UserFilePath(name)));
        }

        public Stream LoadUserFileStream(string name)
        {
            return File.OpenRead(UserFilePath(name));
        }

        public string[] GetUserFileNames(string pattern)
        {
            return Directory.GetFiles(UserFolder, pattern).Select(Path.GetFileName).ToArray();
        }

        /// <summary>
        /// null when there is no such file (a save whose screenshot was never written).
        /// </summary>
        public Texture2D LoadUserTexture(string name)
        {
            if (!UserFileExist(name)[0])
            {
                return null;
            }
            using (Stream stream = LoadUserFileStream(name))
            {
                return Texture2D.FromStream(Season.GraphicsDevice, stream);
            }
        }

        /// <summary>
        /// The text of a user file, "" when there is none.
        /// </summary>
        public string GetUserText(string name)
        {
            string path = UserFilePath(name);
            return File.Exists(path) ? File.ReadAllText(path) : "";
        }
        #endregion

        #region 开发工具文件
        /// <summary>
        /// Lines of a text file of the game's Content folder.
        /// </summary>
        public IEnumerable<string> LoadTexts(string name)
        {
            var lines = new List<string>();
            using (var reader = new StreamReader(TitleContainer.OpenStream("Content/" + name.Replace('\\', '/'))))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    lines.Add(line);
                }
            }
            return lines;
        }

        // ProcessManager builds its paths with '\\'; these take them on any system.
        static string DevPath(string path)
        {
            return path.Replace('\\', Path.DirectorySeparatorChar);
        }

        public string ReadAllText(string path)
        {
            return File.ReadAllText(DevPath(path));
        }

        public string[] ReadAllLines(string path)
        {
            return File.ReadAllLines(DevPath(path));
        }

        public byte[] ReadAllBytes(string path)
        {
            return File.ReadAllBytes(DevPath(path));
        }

        /// <summary>
        /// The folder is made on demand (ProcessManager also writes into the Windows build's bin\Win\Content).
        /// </summary>
        public void WriteAllText(string path, string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(DevPath(path))));
            File.WriteAllText(DevPath(path), text);
        }

        public bool FileExists(string path)
        {
            return File.Exists(DevPath(path));
        }

        public void FileDelete(string path)
        {
            File.Delete(DevPath(path));
        }

        /// <summary>
        /// false opens the file for reading, true creates it for writing.
        /// </summary>
        public Stream FileOpenWrite(string path, bool write)
        {
            return write ? File.Create(DevPath(path)) : File.OpenRead(DevPath(path));
        }

        public bool DirectoryExists(string path)
        {
            return Directory.Exists(DevPath(path));
        }

        public void DirectoryCreateDirectory(string path)
        {
            Directory.CreateDirectory(DevPath(path));
        }

        /// <summary>
        /// Every file under the folder, sub-folders included.
        /// </summary>
        public string[] GetFiles(string path)
        {
            return Directory.GetFiles(DevPath(path), "*", SearchOption.AllDirectories);
        }
        #endregion

        #region 图像处理
        /// <summary>
        /// CoreGame drew the frame into target; the back buffer is given back to the screen and the
        /// picture returned as JPEG (the save slots keep ".jpg" pictures).
        /// </summary>
        public byte[] ScreenShot(GraphicsDevice device, RenderTarget2D target)
        {
            device.SetRenderTarget(null);
            using (var ms = new MemoryStream())
            {
                target.SaveAsJpeg(ms, target.Width, target.Height);
                return ms.ToArray();
            }
        }

        public void ResizeImageFile(byte[] img, int width, int height, bool keepRatio, SeasonTask done)
        {
            using (Texture2D source = LoadPicture(img))
            {
                Point size = ResizeSize(source.Width, source.Height, width, height, keepRatio);
                using (Texture2D result = RenderPicture(source, source.Bounds, size.X, size.Y, SpriteEffects.None))
                using (var ms = new MemoryStream())
                {
                    result.SaveAsJpeg(ms, result.Width, result.Height);
                    done.ParamArrayResultBytes = ms.ToArray();
                }
            }
            done.Start();
        }

        /// <summary>
        /// Stand-in: the desktop has no camera; the request is recorded and nothing is chosen, so the
        /// task is not started.
        /// </summary>
        public void TakePhoto(SeasonTask done)
        {
            DeviceRequests.Add("TakePhoto");
            Season.picStatus = "";
        }

        /// <summary>
        /// Stand-in: no picture picker on the desktop; the request is recorded and nothing is chosen.
        /// </summary>
        public void ChoosePicture(SeasonTask done)
        {
            DeviceRequests.Add("ChoosePicture");
            Season.picStatus = "";
        }

        public void MirrorPicture(byte[] img, SeasonTask done)
        {
            using (Texture2D source = LoadPicture(img))
            using (Texture2D result = RenderPicture(source, source.Bounds, source.Width, source.Height, SpriteEffects.FlipHorizontally))
            {
                done.ParamArrayResultBytes = SavePicture(result);
            }
            done.Start();
        }

        /// <summary>
        /// Turns the picture a quarter to the left quarterTurns times (1 = left, 3 = right).
        /// </summary>
        public void RotatePicture(byte[] img, int quarterTurns, SeasonTask done)
        {
            int width, height;
            Color[] pixels;
            using (Texture2D source = LoadPicture(img))
            {
                width = source.Width;
                height = source.Height;
                pixels = new Color[width * height];
                source.GetData(pixels);
            }
            for (int turn = 0; turn < (quarterTurns % 4 + 4) % 4; turn++)
            {
                // The right column becomes the top row.
                var turned = new Color[pixels.Length];
                for (int y = 0; y < width; y++)
                {
                    for (int x = 0; x < height; x++)
                    {
                        turned[y * height + x] = pixels[x * width + (width - 1 - y)];
                    }
                }
                pixels = turned;
                int w = width;
                width = height;
                height = w;
            }
            using (var result = new Texture2D(Season.GraphicsDevice, width, height))
            {
                result.SetData(pixels);
                done.ParamArrayResultBytes = SavePicture(result);
            }
            done.Start();
        }

        public void CropResizePicture(byte[] img, int x, int y, int width, int height, int outWidth, int outHeight, bool keepRatio, SeasonTask done)
        {
            Point size = ResizeSize(width, height, outWidth, outHeight, keepRatio);
            using (Texture2D source = LoadPicture(img))
            using (Texture2D result = RenderPicture(source, new Rectangle(x, y, width, height), size.X, size.Y, SpriteEffects.None))
            {
                done.ParamArrayResultBytes = SavePicture(result);
            }
            done.Start();
        }

        static Texture2D LoadPicture(byte[] img)
        {
            using (var ms = new MemoryStream(img))
            {
                return Texture2D.FromStream(Season.GraphicsDevice, ms);
            }
        }

        /// <summary>
        /// Pictures the player edits are kept as PNG, as the Android build does.
        /// </summary>
        static byte[] SavePicture(Texture2D picture)
        {
            using (var ms = new MemoryStream())
            {
                picture.SaveAsPng(ms, picture.Width, picture.Height);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// The size of a width*height picture scaled to w*h; with sameRatio both sides take the
        /// smaller scale.
        /// </summary>
        static Point ResizeSize(int width, int height, int w, int h, bool sameRatio)
        {
            float scaleWidth = (float)w / width;
            float scaleHeight = (float)h / height;
            if (sameRatio)
            {
                scaleWidth = scaleHeight = Math.Min(scaleWidth, scaleHeight);
            }
            return new Point((int)Math.Round(width * scaleWidth), (int)Math.Round(height * scaleHeight));
        }

        /// <summary>
        /// Draws the part of source into a new width*height picture, pixels copied as they are.
        /// </summary>
        static Texture2D RenderPicture(Texture2D source, Rectangle part, int width, int height, SpriteEffects effects)
        {
            GraphicsDevice device = Season.GraphicsDevice;
            var target = new RenderTarget2D(device, width, height);
            device.SetRenderTarget(target);
            device.Clear(Color.Transparent);
            using (var batch = new SpriteBatch(device))
            {
                batch.Begin(SpriteSortMode.Immediate, BlendState.Opaque);
                batch.Draw(source, new Rectangle(0, 0, width, height), part, Color.White, 0f, Vector2.Zero, effects, 0f);
                batch.End();
            }
            device.SetRenderTarget(null);
            return target;
        }
        #endregion

        #region 商店、广告与链接
        /// <summary>
        /// What the game asked of the device services below ("OpenLink url", "ShowAd", ...), in order.
        /// </summary>
        public readonly List<string> DeviceRequests = new List<string>();

        /// <summary>
        /// Stand-in: the link is recorded, no browser is opened.
        /// </summary>
        public void OpenLink(string url)
        {
            DeviceRequests.Add("OpenLink " + url);
        }

        /// <summary>
        /// Stand-in for the app store's publisher or search page.
        /// </summary>
        public void OpenMarket(string publisher)
        {
            DeviceRequests.Add("OpenMarket " + publisher);
        }

        /// <summary>
        /// Stand-in for the app store's review page.
        /// </summary>
        public void OpenReview(string name)
        {
            DeviceRequests.Add("OpenReview " + name);
        }

        /// <summary>
        /// Stand-ins for the ad and offer-wall services, which the desktop build has not got.
        /// </summary>
        public void ShowAd()
        {
            DeviceRequests.Add("ShowAd");
        }

        public void AdOffersStart()
        {
            DeviceRequests.Add("AdOffersStart");
        }

        public void ShowOffersWallDialog()
        {
            DeviceRequests.Add("ShowOffersWallDialog");
        }

        /// <summary>
        /// Store licence stand-in: there is no store to unlock the copy, so it stays a trial and
        /// the packs are offered for purchase.
        /// </summary>
        public bool? IsTrialCheck()
        {
            return true;
        }
        #endregion
    }
}
