/*
 * Base for content panels, which all share one static origin chosen by resolution. Each panel
 * fades in over half a second, can fade out, and owns a close button that calls Exit. Subclasses
 * call the base Update to advance timers, draw their own content, then call DrawAfter for the
 * close button. Exit defaults to QuickExit, which raises OnExit and clears the temporary cache
 * once the current screen holds no other open panel.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SanguoSeason.GameScreens;
using SanguoSeason.GameScreens.CityView;
using SanguoSeason.GameManager;

namespace SanguoSeason.GamePanels.ContentPanels
{
    public abstract class ContentPanel : Panel
    {
        protected bool MouseOver;
        protected bool Enable;
        protected Rectangle? Rec;
        protected Vector2 Position;
        protected Texture2D Texture;
        /// <summary>
        /// Fade colour: white scaled by tranAlpha, so 0 is invisible and 1 is opaque.
        /// </summary>
        protected Color tranColor = Color.White;
        protected float tranAlpha;
        /// <summary>
        /// Timers in seconds advanced by Update: entryTime gates the close button, enableTime gates
        /// the back press, and tranTime and exitTime drive the fades.
        /// </summary>
        public float tranTime;
        public float entryTime;
        public float enableTime;
        public float exitTime;
        protected ScreenState screenState;
        /// <summary>
        /// Static, so SetPositions in any panel moves the origin for all panels.
        /// </summary>
        protected static Vector2 backPos = new Vector2(4, 1);
        public event EventHandler<EventArgs> OnExit;
        protected ButtonTexture btCloseView;
        public bool EnableFadeOut = false;

        public ContentPanel()
        {
            // Runs before the close button is built, so the button uses the origin for the current
            // resolution; subclass constructors run after this and see the same origin.
            SetPositions();
            btCloseView = new ButtonTexture("MainGame\\Star", "Star", backPos + new Vector2(532, 12));
            btCloseView.OnButtonPress += delegate
            {
                Exit();
            };
        }

        public override void SetPositions()
        {
            // The two smaller resolutions share one origin; any unlisted resolution takes the last
            // branch.
            if (Session.Resolution == "800*480")
            {
                backPos = new Vector2(4, 1);
            }
            else if (Session.Resolution == "960*640")
            {
                backPos = new Vector2(4, 1);
            }
            else if (Session.Resolution == "1136*640")
            {
                backPos = new Vector2(150, 1);
            }
            else
            {
                backPos = new Vector2(222, 11);
            }
            base.SetPositions();
        }

        public override void Update(Vector2 pos, float elapsed)
        {
            entryTime += elapsed;
            enableTime += elapsed;
            if (screenState == ScreenState.TransitionOn)
            {
                // Example: with elapsed 0.016, tranTime passes 0.5 after 32 frames, and the next
                // frame clamps it to 0.5 and sets Active.
                if (tranTime < 0.5f)
                {
                    tranTime += elapsed;
                }
                else
                {
                    tranTime = 0.5f;
                    screenState = ScreenState.Active;
                }
                tranAlpha = tranTime / 0.5f;
                tranColor = Color.White * tranAlpha;
            }
            else if (screenState == ScreenState.TransitionOff)
            {
                // Fades out only when EnableFadeOut is set; otherwise TransitionOff leaves the
                // alpha unchanged.
                if (EnableFadeOut)
                {
                    if (exitTime <= 0.5f)
                    {
                        exitTime += elapsed;
                    }
                    else
                    {
                        exitTime = 0.5f;
                        QuickExit();
                    }
                    // Alpha falls from 1 to 0 as exitTime goes from 0 to 0.5.
                    tranAlpha = (0.5f - exitTime) / 0.5f;
                    tranColor = Color.White * tranAlpha;
                }
            }

            // The close button ignores input for the first half second.
            if (entryTime >= 0.5f)
            {
                btCloseView.Update();
            }

            // A back press closes the panel only in city view, after 0.2 seconds, never for a
            // CityContentPanel, and only while CreditPanel.status is empty.
            if (InputManager.IsBackPressed && CityViewScreen.Current != null && enableTime > 0.2f && !(this is CityContentPanel) && CreditPanel.status == "")
            {
                Exit();
            }
        }

        public override void Draw()
        {
        }

        public void DrawAfter()
        {
            btCloseView.Draw(null, tranColor);
        }

        /// <summary>
        /// Subclasses override this to validate before calling base; calling QuickExit directly
        /// skips that check.
        /// </summary>
        public virtual void Exit()
        {
            QuickExit();
        }

        public virtual void QuickExit()
        {
            // Raised with a null sender and null args.
            if (OnExit != null) OnExit(null, null);
            // Clears the temp cache only when none of the current screen's panel fields is set, so
            // any panel still stored there blocks the clear.
            if (CityViewScreen.Current != null)
            {
                if (CityViewScreen.Current.currentCityContent == null)
                {
                    if (CityViewScreen.Current.currentContent == null)
                    {
                        CacheManager.Clear(CacheType.Temp);
                    }
                }
            }
            else
            {
                if (MainGameScreen.Current.generalPanel == null)
                {
                    if (MainGameScreen.Current.generalSelectPanel == null)
                    {
                        if (MainGameScreen.Current.citySelectPanel == null)
                        {
                            if (MainGameScreen.Current.armyPanel == null)
                            {
                                if (MainGameScreen.Current.tresureSelectPanel == null)
                                {
                                    if (MainGameScreen.Current.treasurePanel == null)
                                    {
                                        if (MainGameScreen.Current.creditPanel == null)
                                        {
                                            CacheManager.Clear(CacheType.Temp);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
