/*
 * Base class for game screens: it holds the state a ScreenManager drives each frame through
 * Update, HandleInput and Draw, and runs entry and exit transitions. Update advances EntryTime
 * and, while in TransitionOn or TransitionOff, derives alpha and fade from elapsed time. It fires
 * the one-shot center and after callbacks, and at the end of an exit removes the screen via
 * QuickExitScreen. ExitScreen starts that path, or removes the screen at once when neither fade
 * mode is on. Draw overlays a full-screen fade texture tinted by fadeColor, so LoadContent must
 * run first to size it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using SanguoSeason.GameManager;
using SanguoSeason.GamePanels;
using System;

namespace SanguoSeason.GameScreens
{
	public abstract class GameScreen
	{
		protected PopUpPanel errPanel;

		private Vector2? basePosition;

		private Vector2 basePositionVector2;

		public bool IsPopup;

		public bool EnableTranFade;

		public bool EnableLightFade;

		public bool DisplayBackFade = true;

		protected Rectangle fadeScreenDestination;

		public float EntryTime;

		public float ExitTime;

		protected float EnableTime;

		public DateTime? LastClickTime;

		protected Color alphaColor = Color.White * 0f;

		protected Color fadeColor = Color.White * 0f;

		protected float alpha;

		protected float fade;

		private bool IsEntryCenterStart;

		private bool IsExitCenterStart;

		private bool isExiting;

		private bool isOpening;

		public bool SetNotPopUpAfterFadeOut;

		private bool otherScreenHasFocus;

		public ScreenManager ScreenManager;

		public bool HandleKeyboard;

		public ScreenState ScreenState = ScreenState.Active;

		public bool IsActive = true;

		public static int SWidth
		{
			get
			{
				return Session.ResolutionX;
			}
		}

		public static int SHeight
		{
			get
			{
				return Session.ResolutionY;
			}
		}

		/// <summary>
		/// Offset that centers an 800 by 480 layout on the current resolution; halving is integer
		/// division before the float cast, so 1136 by 640 gives (168, 80).
		/// </summary>
		protected Vector2 ext
		{
			get
			{
				return new Vector2((float)((Session.ResolutionX - 800) / 2), (float)((Session.ResolutionY - 480) / 2));
			}
		}

		protected Vector2 CanvasSize
		{
			get;
			set;
		}

		/// <summary>
		/// Computed once, on first read, from CanvasSize at that moment and then cached, so later
		/// CanvasSize changes do not move it; an 800 by 480 canvas at 960 by 640 gives (80, 80).
		/// </summary>
		protected Vector2 BasePosition
		{
			get
			{
				if (!this.basePosition.HasValue)
				{
					this.basePosition = new Vector2?(new Vector2(((float)GameScreen.SWidth - this.CanvasSize.X) / 2f, ((float)GameScreen.SHeight - this.CanvasSize.Y) / 2f));
					this.basePositionVector2 = this.basePosition.Value;
				}
				return this.basePositionVector2;
			}
		}

		protected int poX
		{
			get
			{
				return InputManager.PoX;
			}
		}

		protected int poY
		{
			get
			{
				return InputManager.PoY;
			}
		}

		/// <summary>
		/// True outside transitions; in either transition state it turns true once EntryTime
		/// reaches 0.5, or at once when the two-phase fade is off.
		/// </summary>
		public bool DisplayMainTexture
		{
			get
			{
				return (this.ScreenState == ScreenState.TransitionOff) ? ((double)this.EntryTime >= 0.5 || !this.EnableTranFade) : (this.ScreenState != ScreenState.TransitionOn || ((double)this.EntryTime >= 0.5 || !this.EnableTranFade));
			}
		}

		public event EventHandler Exiting;

		public event EventHandler Opening;

		public event EventHandler AfterExiting;

		public event EventHandler<EventArgs> OnEntryCenter;

		public event EventHandler<EventArgs> OnEntryAfter;

		public event EventHandler<EventArgs> OnExitCenter;

		public event EventHandler<EventArgs> onExitAfter;

		/// <summary>
		/// Exiting is raised only on a false-to-true change, so setting true twice raises it once;
		/// IsOpening below follows the same rule.
		/// </summary>
		public bool IsExiting
		{
			get
			{
				return this.isExiting;
			}
			protected internal set
			{
				bool flag = !this.isExiting && value;
				this.isExiting = value;
				bool flag2 = flag && this.Exiting != null;
				if (flag2)
				{
					this.Exiting(this, EventArgs.Empty);
				}
			}
		}

		public bool IsOpening
		{
			get
			{
				return this.isOpening;
			}
			protected internal set
			{
				bool flag = !this.isOpening && value;
				this.isOpening = value;
				bool flag2 = flag && this.Opening != null;
				if (flag2)
				{
					this.Opening(this, EventArgs.Empty);
				}
			}
		}

		protected Microsoft.Xna.Framework.Graphics.SpriteBatch SpriteBatch
		{
			get
			{
				return CoreGame.Current.spriteBatch;
			}
		}

		protected ContentManager Content
		{
			get
			{
				return CoreGame.Current.contentManager;
			}
		}

		protected Microsoft.Xna.Framework.Graphics.SpriteFont LightAncientE
		{
			get
			{
				return CoreGame.Current.LightAncientE;
			}
		}

		protected Microsoft.Xna.Framework.Graphics.SpriteFont LightAncient
		{
			get
			{
				return CoreGame.Current.LightAncient;
			}
		}

		protected Microsoft.Xna.Framework.Graphics.SpriteFont LightAncientL
		{
			get
			{
				return CoreGame.Current.LightAncientL;
			}
		}

		protected Microsoft.Xna.Framework.Graphics.SpriteFont LightAncientM
		{
			get
			{
				return CoreGame.Current.LightAncientM;
			}
		}

		/// <summary>
		/// Returns true when called less than time seconds after the last accepted call, so callers
		/// can drop rapid repeat clicks. The first call, and any call past the window, stores the
		/// current moment and returns false. Rejected calls leave the stored moment as it is, so
		/// with time 0.3, calls at 0, 0.2 and 0.35 seconds return false, true, false.
		/// </summary>
		protected bool CheckInputTime(float time)
		{
			bool flag = !this.LastClickTime.HasValue;
			bool result;
			if (flag)
			{
				this.LastClickTime = new DateTime?(DateTime.Now);
				result = false;
			}
			else
			{
				bool flag2 = (DateTime.Now - this.LastClickTime.Value).TotalSeconds < (double)time;
				if (flag2)
				{
					result = true;
				}
				else
				{
					this.LastClickTime = new DateTime?(DateTime.Now);
					result = false;
				}
			}
			return result;
		}

		public virtual void LoadContent()
		{
			// Sizes the fade overlay drawn in Draw to the whole screen; before this runs the
			// rectangle is empty.
			this.fadeScreenDestination = new Rectangle(0, 0, GameScreen.SWidth, GameScreen.SHeight);
		}

		public virtual void UnloadContent()
		{
		}

		public virtual void SetPosition()
		{
		}

		protected bool UpdatePre(float gameTime)
		{
			return false;
		}

		/// <summary>
		/// EntryTime and EnableTime grow every frame in any state, while ExitTime grows only during
		/// TransitionOff.
		/// </summary>
		public virtual void Update(float gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
		{
			this.otherScreenHasFocus = otherScreenHasFocus;
			this.EntryTime += gameTime;
			this.EnableTime += gameTime;
			bool enableTranFade = this.EnableTranFade;
			// Two-phase fade: in the first half second fade rises from 0 to 1, then alpha flips
			// and fade falls back to 0. At EntryTime 0.25 entry gives alpha 0 and fade 0.5; at
			// 0.75 it gives alpha 1 and fade 0.5.
			if (enableTranFade)
			{
				bool flag = this.ScreenState == ScreenState.TransitionOn;
				if (flag)
				{
					bool flag2 = (double)this.EntryTime <= 0.5;
					if (flag2)
					{
						this.alpha = 0f;
						this.fade = this.EntryTime * 2f;
					}
					else
					{
						bool flag3 = 0.5 < (double)this.EntryTime && (double)this.EntryTime <= 1.0;
						if (flag3)
						{
							this.alpha = 1f;
							this.fade = 2f * (1f - this.EntryTime);
							// Center and after callbacks get null sender and args and are then
							// dropped, so each subscription fires at most once.
							bool flag4 = this.OnEntryCenter != null && !this.IsEntryCenterStart;
							if (flag4)
							{
								this.IsEntryCenterStart = true;
								this.OnEntryCenter(null, null);
								this.OnEntryCenter = null;
							}
						}
						else
						{
							bool flag5 = this.OnEntryAfter != null;
							if (flag5)
							{
								this.OnEntryAfter(null, null);
								this.OnEntryAfter = null;
							}
							this.ScreenState = ScreenState.Active;
							this.fade = 0f;
						}
					}
				}
				else
				{
					bool flag6 = this.ScreenState == ScreenState.TransitionOff;
					if (flag6)
					{
						// Exit mirrors entry on ExitTime with alpha 1 then 0; past one second
						// onExitAfter runs and QuickExitScreen removes the screen.
						this.ExitTime += gameTime;
						bool flag7 = (double)this.ExitTime <= 0.5;
						if (flag7)
						{
							this.alpha = 1f;
							this.fade = this.ExitTime * 2f;
						}
						else
						{
							bool flag8 = 0.5 < (double)this.ExitTime && (double)this.ExitTime <= 1.0;
							if (flag8)
							{
								this.alpha = 0f;
								this.fade = 2f * (1f - this.ExitTime);
								bool flag9 = this.OnExitCenter != null && !this.IsExitCenterStart;
								if (flag9)
								{
									this.IsExitCenterStart = true;
									this.OnExitCenter(null, null);
									this.OnExitCenter = null;
								}
							}
							else
							{
								bool flag10 = this.onExitAfter != null;
								if (flag10)
								{
									this.onExitAfter(null, null);
									this.onExitAfter = null;
								}
								this.QuickExitScreen();
							}
						}
					}
				}
				this.alphaColor = Color.White * this.alpha;
				this.fadeColor = Color.White * this.fade;
			}
			else
			{
				bool enableLightFade = this.EnableLightFade;
				// Light fade ramps alpha linearly: 0 to 1 on entry and 1 to 0 on exit. The center
				// callback fires at 0.4 seconds in and 0.5 seconds out; this branch leaves fade
				// unchanged.
				if (enableLightFade)
				{
					bool flag11 = this.ScreenState == ScreenState.TransitionOn;
					if (flag11)
					{
						bool flag12 = (double)this.EntryTime <= 1.0;
						if (flag12)
						{
							this.alpha = this.EntryTime;
							bool flag13 = (double)this.EntryTime >= 0.4 && !this.IsEntryCenterStart && this.OnEntryCenter != null;
							if (flag13)
							{
								this.IsEntryCenterStart = true;
								this.OnEntryCenter(null, null);
								this.OnEntryCenter = null;
							}
						}
						else
						{
							this.ScreenState = ScreenState.Active;
						}
					}
					else
					{
						bool flag14 = this.ScreenState == ScreenState.TransitionOff;
						if (flag14)
						{
							this.ExitTime += gameTime;
							bool flag15 = (double)this.ExitTime <= 1.0;
							if (flag15)
							{
								this.alpha = 1f - this.ExitTime;
								bool flag16 = (double)this.ExitTime >= 0.5 && !this.IsExitCenterStart && this.OnExitCenter != null;
								if (flag16)
								{
									this.IsExitCenterStart = true;
									this.OnExitCenter(null, null);
									this.OnExitCenter = null;
								}
							}
							else
							{
								this.QuickExitScreen();
							}
						}
					}
					this.alphaColor = Color.White * this.alpha;
					this.fadeColor = Color.White * this.fade;
				}
			}
		}

		public virtual void HandleInput(object sender, float gameTime)
		{
		}

		protected virtual void DrawPre()
		{
			bool flag = CoreGame.Current != null && Season.GraphicsDevice != null;
			if (flag)
			{
				Season.GraphicsDevice.Clear(Color.Transparent);
			}
		}

		public virtual void Draw()
		{
			CacheManager.Draw("Share\\FadeScreen", this.fadeScreenDestination, this.fadeColor);
		}

		/// <summary>
		/// With a fade mode on, TransitionOff lets Update animate the exit and then call
		/// QuickExitScreen; otherwise removal happens now.
		/// </summary>
		public void ExitScreen()
		{
			this.IsExiting = true;
			bool flag = this.EnableTranFade || this.EnableLightFade;
			if (flag)
			{
				this.ScreenState = ScreenState.TransitionOff;
			}
			else
			{
				this.QuickExitScreen();
			}
		}

		/// <summary>
		/// Skips any animation, removes the screen from ScreenManager, which must be set, and then
		/// raises AfterExiting.
		/// </summary>
		public void QuickExitScreen()
		{
			this.IsExiting = true;
			this.ScreenManager.RemoveScreen(this);
			bool flag = this.AfterExiting != null;
			if (flag)
			{
				this.AfterExiting(null, null);
			}
		}
	}
}
