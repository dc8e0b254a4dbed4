/*
 * Sets up and drives the game's top-level loop: it owns the content managers, lazily loaded fonts,
 * the sprite batch and the screen manager, and exposes one shared instance through Current. The
 * host is expected to construct it, then call Init and LoadContent, and then call Update and Draw
 * each frame. LoadContent starts server setup at once on most platforms, while on WP and WinRT
 * Update does this after half a second of accumulated time. A splash image is drawn while
 * DisplayMetroStart holds and time is small. Errors from screen updates or drawing are stored in
 * err, and Draw can capture a frame to a file when takePicture is set.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using SanguoSeason.GameScreens;
using SeasonContracts;
using SanguoSeason.Tools;


using Microsoft.Xna.Framework.Graphics.PackedVector;
namespace SanguoSeason.GameManager
{
    /// <summary>
    /// 用于初始化内容.
    /// </summary>
    public class CoreGame
     {
        /// <summary>
        /// Assigned first thing in the constructor, so code that runs during construction can
        /// already reach this instance.
        /// </summary>
        public static CoreGame Current;
        
		public SpriteBatch spriteBatch ;
        
        public ScreenManager ScreenManager;
        public ContentManager contentManager;
        public ContentManager AncientContent;
        public ContentManager MusicContent;
        public ContentManager SoundContent;
		SpriteFont lightAncient ;
        SpriteFont lightAncientL ;
        SpriteFont lightAncientE ;
		SpriteFont lightAncientM ;
	
        /// <summary>
        /// Loads the font on first read if nothing was assigned; LoadContent also assigns it
        /// directly.
        /// </summary>
        public SpriteFont LightAncientE
        {
            get {
                if (lightAncientE == null)
                    lightAncientE = contentManager.Load<SpriteFont>("LightAncientE");
                return lightAncientE;
            }
            set { lightAncientE = value; }
        }
        public SpriteFont LightAncientM
        {
            get
            {
                if (lightAncientM == null)
                    lightAncientM = contentManager.Load<SpriteFont>("LightAncientM");
                return lightAncientM;
            }
			set { lightAncientM = value; }
        }
        public SpriteFont LightAncientL
        {
            get {
                // Assigns through the property setter, which stores into the same backing field
                // that is then returned.
                if (lightAncientL == null)
                    LightAncientL = contentManager.Load<SpriteFont>("LightAncientL");
                return lightAncientL; 
            }
			set { lightAncientL = value; }
        }


        /// <summary>
        /// Unlike the other fonts, this does not load its own field; it calls
        /// Session.LoadAncientContent with the current language and returns whatever the field
        /// holds afterwards, which may still be null.
        /// </summary>
        public SpriteFont LightAncient
        {
            get {
                if (lightAncient == null)
                    Session.LoadAncientContent(Setting.Current.Language);
                return lightAncient; 
            }
            set {
				lightAncient = value; 
            }
        }

        public string picture="";
        /// <summary>
        /// Only the value true triggers a capture in Draw; null and false both mean no capture.
        /// </summary>
        public bool? takePicture;
        RenderTarget2D screenshot;
        /// <summary>
        /// Shared draw position for both the view text and the warning text in Draw.
        /// </summary>
        public Vector2 errPos = Vector2.Zero;
        public string err = "";
        public string warn = "";
        /// <summary>
        /// A warning is drawn only while less than 20 seconds have passed since this time, and only
        /// when it is non-null.
        /// </summary>
        public DateTime? lastWarnTime;
        #region 界面全局调试

        public string view = "";
        public Texture2D tex;
        #endregion
        public float time = 0;
        /// <summary>
        ///缩放比例 
        /// </summary>
        public Matrix SpriteScale;
        /// <summary>
        /// 是否高清屏
        /// </summary>
        public bool isRetina;

        /// <summary>
        /// When true, Draw begins the sprite batch with SpriteScale as its transform; otherwise no
        /// transform is applied.
        /// </summary>
        public bool disScale;
        /// <summary>
        /// Latches the one-time deferred setup in Update so it runs once, not every frame after
        /// half a second.
        /// </summary>
        public bool beginInitGameData;
        public bool isViewAd = true;
        public CoreGame(ContentManager content)
        {
            Current = this;            contentManager = content;
            Season.InitGraphicsDeviceManager();
            content.RootDirectory = "Content";
            // The three extra managers share the service provider and root directory, so each
            // group of assets can be unloaded on its own.
            AncientContent = new ContentManager(content.ServiceProvider, content.RootDirectory);
            AncientContent.RootDirectory = "Content";
            MusicContent = new ContentManager(content.ServiceProvider, content.RootDirectory);
            MusicContent.RootDirectory = "Content";
            SoundContent = new ContentManager(content.ServiceProvider, content.RootDirectory);
            SoundContent.RootDirectory = "Content";
#region 启动设置

			this.ScreenManager = new ScreenManager();
            Setting.Init();
            // The mouse cursor is made visible only on the Windows, WinRT and Desktop platforms.
            if (Season.PlatForm == PlatForm.Windows || Season.PlatForm == PlatForm.WinRT || Season.PlatForm == PlatForm.Desktop)
            {
                SeasonBase.Current.SetMouseVisible(true);
            }
			SeasonBase.Current.SetBarStyle();
            SeasonBase.Current.SetTimerDisabled(true);
            #endregion
            SeasonBase.Current.ApplicationViewChanged();
            // Positions are computed once here and again on every splash frame in Draw, so
            // resolution changes are picked up.
            SetPosition();
        }
        public Rectangle fullScreenDestination;
		public void SetPosition()
        {
            // At 800*480 the fixed logo positions are used as is. Otherwise both are shifted by
            // half the extra width and height; for example, a 1280 by 720 resolution gives an
            // offset of (240, 120), moving the main logo to (487, 156).
            if (Session.Resolution == "800*480")
            {
                posSeasonMain = new Vector2(247, 36);
                posSeasonTitle = new Vector2(223, 370);
            }
            else
            {
                var point = new Vector2((Session.ResolutionX - 800) / 2, (Session.ResolutionY - 480) / 2);
                posSeasonMain = new Vector2(247, 36) + point;
                posSeasonTitle = new Vector2(223, 370) + point;
				// For these three real resolutions the shifted positions are divided by 1.26 and
				// then moved 30 pixels apart vertically, the main logo up and the title down.
				if (Session.RealResolution == "1334*750" || Session.RealResolution == "1704*960" || Session.RealResolution == "2208*1242")
                {
					posSeasonMain /= 1.26f;
                    posSeasonMain.Y -= 30;
					posSeasonTitle /= 1.26f;
                    posSeasonTitle.Y += 30;
				}
			}
		}
		/// <summary>
		///最后渲染层, 截屏ui渲染层(部渲染在屏幕渲染层)
		/// </summary>
		public Texture2D renderLast;
		Vector2 posSeasonMain = new Vector2(247, 36);
        Vector2 posSeasonTitle = new Vector2(233, 370);
        /// <summary>
        /// 用于第一次加载时的初始化
        /// </summary>
        public void Init()
        {
            // Display changes are applied here except on WP, where Update applies graphics later.
            if (Season.PlatForm != PlatForm.WP)
                Session.ChangeDisplay();
            Session.TextureRecs = TextureRecsManager.AllTextureRectangles();
            if (Season.PlatForm == PlatForm.Desktop)
                SeasonBase.Current.SetWindowAllowUserResizing(true);
			try
			{
				// The starting screen depends on the product name; a failure to build or add it is
				// stored in err, which also switches Update and Draw to their unguarded paths.
				GameScreen tex = SeasonBase.Product == "CreatorsSeason" ? new CreatorsMenuScreen() : new MainMenuScreen();

				this.ScreenManager.AddScreen(tex);
			}
			catch (Exception exp)
			{
                err = exp.ToString();
                SeasonTools.SendErrMsg("MainMenuScreen", exp);
			}
		}
		/// <summary>
		/// 连接服务器
		/// </summary>
		public void ConnectServer()
		{
            // The two synchronous steps are wrapped separately, so a failure in user setup still
            // lets the local summary load.
            try
            {
                Session.InitGameUser();
            }
            catch (Exception exp)
            {
                SeasonTools.SendErrMsg("InitGameUser", exp);
            }

            try
            {
                SummaryManager.LoadUserLocalSummary();
            }
            catch (Exception exp)
            {
                SeasonTools.SendErrMsg("LoadUserLocalSummary", exp);
            }

            // The three background tasks are started one after another and this method does not
            // wait for any of them.
            new SeasonTask(() =>
            {
                ServerStatusManager.RequestServer();
            }).Start();
            
            new SeasonTask(() =>
            {
                
                // Failures in auto-login or cloud status setup are swallowed with no report.
                try
                {
                    GameUserManager.AutoLogin();
                    SummaryManager.InitCloudStatus();
                }
                catch
                {
                }
            }).Start();

            new SeasonTask(() =>
            { 
            try
            {
                Session.InitGameData();
                InAppPaymentBase.Current.InitService();
            }
            catch (Exception exp)
            {
                SeasonTools.SendErrMsg("Session.InitGameData()", exp);
            }
            }).Start(); 
		}
        /// <summary>
        /// 加载游戏内容
        /// </summary>
		public void LoadContent(GraphicsDevice graph)
        {
            // WP and WinRT skip this call here; Update makes it for them after half a second.
            if (Season.PlatForm != PlatForm.WP && Season.PlatForm != PlatForm.WinRT)
                ConnectServer();

            try
            {
                spriteBatch = new SpriteBatch(graph);
                LightAncientE = contentManager.Load<SpriteFont>("LightAncientE");
                LightAncientL = contentManager.Load<SpriteFont>("LightAncientL");
				Session.LoadAncientContent(Setting.Current.Language);
                // Only these gesture types are enabled; others are not reported by the touch
                // panel.
                TouchPanel.EnabledGestures = GestureType.Tap
                    | GestureType.Hold | GestureType.HorizontalDrag
                   | GestureType.Pinch|GestureType.DragComplete
                    ;

                // Sized to the viewport at load time; Draw recreates it if it is missing or has
                // lost its device.
                screenshot = new RenderTarget2D(Season.GraphicsDevice, Season.GraphicsDevice.Viewport.Width, Season.GraphicsDevice.Viewport.Height, false, SurfaceFormat.Color, DepthFormat.None);
                if (Season.PlatForm == PlatForm.Windows)
                    SeasonBase.Current.InitInputCapturer();
            }
            catch (Exception exp)
            {
                err = exp.ToString();
                SeasonTools.SendErrMsg("LoadContent", exp);
                throw exp ;
            }
        }
        
        /// <summary>
        /// 更新游戏逻辑
        /// </summary>
        /// <param name="ti">The delta time.</param>
        public void Update(float ti)
        {
            // Accumulated seconds drive both the deferred setup and the splash timing in Update
            // and Draw.
            time += ti;
            if (time >= .5f && !beginInitGameData)
            {
                beginInitGameData = true;
                if (Season.PlatForm == PlatForm.WP || Season.PlatForm == PlatForm.WinRT)
                {
                    Session.ApplyGraphics();
                    ConnectServer();
                }
            }
            // While the splash is on, screen updates are held for the first half second even
            // though Draw keeps the splash up until 1.5 seconds.
            if (SeasonBase.Current.DisplayMetroStart && time <= .5f) return;
			// No screen logic runs while text input is active.
			if (SeasonBase.Current.InputTextNow())
				return;
			// Only while err is empty and debug mode is off are exceptions caught and recorded;
			// once err is set, or in debug mode, update exceptions reach the caller.
			if (string.IsNullOrEmpty(err) && !SeasonBase.Current.DebugMode)
				try
				{
					this.ScreenManager.Update(ti);
				}
				catch (Exception exp)
				{
                    err = exp.ToString();
                    SeasonTools.SendErrMsg("UpdateError", exp);
				}
			else
			{ 
                this.ScreenManager.Update(ti);
			}
        }
        /// <summary>
        /// 绘制游戏界面
        /// </summary>
        public void Draw()
        {
            // On these platforms a pending capture redirects drawing into the screenshot target; a
            // failure there is ignored and drawing continues to the current target.
            if (Season.PlatForm == PlatForm.Windows || Season.PlatForm == PlatForm.WP || Season.PlatForm == PlatForm.WinRT || Season.PlatForm == PlatForm.Android || Season.PlatForm == PlatForm.Desktop)
                if (takePicture == true)
                {
					try
					{
                        if (screenshot == null || screenshot.GraphicsDevice == null)
                        {
                            screenshot = new RenderTarget2D(Season.GraphicsDevice, Season.GraphicsDevice.Viewport.Width, Season.GraphicsDevice.Viewport.Height, false, SurfaceFormat.Color, DepthFormat.None);
                        }
						Season.GraphicsDevice.SetRenderTarget(screenshot);
					}
					catch (Exception)
					{ 
						
					}
                }
            if (disScale)
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, transformMatrix: SpriteScale);
            else
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);
            if (SeasonBase.Current.DisplayMetroStart && time <= 1.5f)
            {


                
				// Background stretch factors by real resolution; for example, 960*640 stretches by
				// 1.2 horizontally and 1.34 vertically, and an unlisted resolution uses the input
				// draw scale horizontally with 1.6 vertically.
				var percent = new Vector2(1, 1);
                if (Session.RealResolution == "800*480") { }
                else if (Session.RealResolution == "960*640")
				{
					percent = new Vector2(1.2f, 1.34f);
				}
				else if (Session.RealResolution == "1136*640")
				{
					percent = new Vector2(1.42f, 1.34f);
				}
				else if (Session.RealResolution == "1334*750")
				{
					percent = new Vector2(1.183f, 1.117f);
				}
				else if (Session.RealResolution == "1704*960")
				{
					percent = new Vector2(1.183f, 1.117f);
				}
                else if (Session.RealResolution == "2208*1242")
                {
					percent = new Vector2(1.183f, 1.117f);
				}
				else
				{
					percent = new Vector2(InputManager.ScaleDraw.X, 1.6f);
                }
					SetPosition();
                Season.GraphicsDevice.Clear(Color.Transparent);
                CacheManager.Draw("MainMenu\\Background", Vector2.Zero, null, Color.White, SpriteEffects.None, percent);
                CacheManager.Draw("MainMenu\\SeasonMain", posSeasonMain, Color.White);
				CacheManager.Draw("MainMenu\\Title", posSeasonTitle, Color.White);
            }
            else
            {
                Season.GraphicsDevice.Clear(Color.Transparent);
                // Same guarded or unguarded choice as in Update, here for drawing screens.
                if (string.IsNullOrEmpty(err) && !SeasonBase.Current.DebugMode)
                    try
                    {

                        this.ScreenManager.Draw();
                    }
                    catch (Exception exp)
                    {
                        err = exp.ToString();
                        SeasonTools.SendErrMsg("DrawError", exp);
                    }
                else
                {
                    this.ScreenManager.Draw();
                }

                if (!string.IsNullOrEmpty(view))
				{

                    // The debug view text is wrapped by WordTools.SplitLineString at 100 before it
                    // is drawn in red.
                    CacheManager.DrawString(LightAncient, "view:" + WordTools.SplitLineString(view, 100), errPos, Color.Red, 0f, Vector2.Zero, 0.8f, SpriteEffects.None, 1f, false, false);
				}

				if (!string.IsNullOrEmpty(warn) && lastWarnTime!=null)
                {
					if ((DateTime.Now - lastWarnTime.Value).TotalSeconds < 20)
					{
						CacheManager.DrawString(LightAncient, "Warn:" + warn, errPos, Color.Red, 0f, Vector2.Zero, 0.8f, SpriteEffects.None, 1f, false, false);
					}
				}
			}
            // Drawn last inside the batch, so it sits above the screens and any debug text.
            if (renderLast != null)
			{
				spriteBatch.Draw(renderLast, Vector2.Zero, Color.White);
			}
            spriteBatch.End();

			// The capture runs only when no error is recorded; otherwise takePicture stays true
			// and the capture is retried on later frames.
			if (takePicture == true && string.IsNullOrEmpty(err))
            {
                // Cleared before the attempt, so a failed capture is not retried.
                takePicture = false;
                try {
                    if (Season.PlatForm == PlatForm.Windows || Season.PlatForm == PlatForm.WP || Season.PlatForm == PlatForm.WinRT || Season.PlatForm == PlatForm.Android || Season.PlatForm == PlatForm.Desktop)
                    {
						if (screenshot != null)
						{
							byte[] arr = SeasonBase.Current.ScreenShot(Season.GraphicsDevice, screenshot);
							if (arr != null && arr.Length > 0)
                            {

								// The empty task carries the callback: ResizeImageFile scales the
								// captured bytes to 800 by 480, and the save to the path in
								// picture happens only if the task ends with non-empty result
								// bytes.
								SeasonTask task = new SeasonTask(() => { });
                                task.OnStartFinish += (result) =>
								{
                                    if (task.ParamArrayResultBytes != null && task.ParamArrayResultBytes.Length > 0)
                                    {
										SeasonBase.Current.SaveUserFile(picture, task.ParamArrayResultBytes);
                                    }
                                    
								};
								SeasonBase.Current.ResizeImageFile(arr, 800, 480, false,task);
							}
						}

					}
                }
                catch (Exception exp)
                {
					SanguoSeason.Tools.WebTools.TakeWarnMsg("游戏界面截屏失败:","takePicture：",exp);
                }
            }
        }
    }
}
